/*
 * Supplies a time and delta that come either from Unity's clock or from values set from outside,
 * and pushes them to shaders as the globals _NetTime and _NetPulse. In local mode Tick refreshes
 * the shader values every frame; in distant mode they are refreshed only when SetDistantTIme is
 * called. GetLocalData and SetDistantData pack and unpack the pair as two 4-byte floats.
 */
using UnityEngine;
using Zenject;

namespace XdeNetwork
{
    public class XdeTime : ITickable
    {
        public enum TimeMode
        {
            Local, Distant
        }

        public TimeMode mode { get; private set; }

        public float deltaTime
        {
            get
            {
                if (mode == TimeMode.Local)
                {
                    return Time.deltaTime;
                }
                return _deltaTime;
            }
        }

        public float time
        {
            get
            {
                if (mode == TimeMode.Local)
                {
                    return Time.time;
                }
                return _time;
            }
        }

        private float _time;
        private float _deltaTime;

        private float[] netTimes;
        private byte[] netData;

        Vector4 pulseVector = Vector4.zero;

        public XdeTime()
        {
            mode = TimeMode.Local;
            _time = time;
            netTimes = new float[2];
            netData = new byte[8];
        }

        public void StarttNetMode()
        {
            mode = TimeMode.Distant;
        }

        public void StoptNetMode()
        {
            mode = TimeMode.Local;
            UpdateShaderInfo();
        }

        public void SetDistantTIme(float total, float delta)
        {
            _time = total;
            _deltaTime = delta;
            UpdateShaderInfo();
        }

        public void Tick()
        {
            if (mode == TimeMode.Local)
            {
                UpdateShaderInfo();
            }
        }

        public void UpdateShaderInfo()
        {
            Shader.SetGlobalVector("_NetTime", GetTimeVector());
            UpdatePulseVector();
            Shader.SetGlobalVector("_NetPulse", pulseVector);
        }

        Vector4 GetTimeVector()
        {
            return new Vector4(time / 20.0f, time, time * 2.0f, time * 3.0f);
        }

        /// <summary>
        /// Each component is a sawtooth of elapsed time with its own period of 1, 1.5, 4 or 10 s.
        /// For example, x = 0.98 with a delta of 0.05 becomes 1.03 % 1 = 0.03.
        /// </summary>
        void UpdatePulseVector()
        {
            pulseVector.x = (pulseVector.x + deltaTime) % 1.0f;
            pulseVector.y = (pulseVector.y + deltaTime) % 1.5f;
            pulseVector.z = (pulseVector.z + deltaTime) % 4.0f;
            pulseVector.w = (pulseVector.w + deltaTime) % 10.0f;
        }

        /// <summary>
        /// Always reads Unity's clock whatever the mode, and returns the same buffer on every call,
        /// so its contents change on the next call.
        /// </summary>
        public byte[] GetLocalData()
        {
            netTimes[0] = Time.time;
            netTimes[1] = Time.deltaTime;
            System.Buffer.BlockCopy(netTimes, 0, netData, 0, netData.Length);
            return netData;
        }

        /// <summary>
        /// Only stores the values; unlike SetDistantTIme, it does not refresh the shader globals.
        /// </summary>
        public void SetDistantData(byte[] data)
        {
            System.Buffer.BlockCopy(data, 0, netTimes, 0, data.Length);
            _time = netTimes[0];
            _deltaTime = netTimes[1];
        }
    }
}
