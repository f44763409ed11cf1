/*
 * Keeps render state and per-camera command buffers in step with a CameraInventory. The
 * constructor subscribes to the inventory's add and remove events, so each arriving camera gets
 * the current clear and occlusion settings plus one buffer from every registered config. Each
 * departing camera has those buffers handed to the configs' destructors. Changing ShadowsEnabled
 * or SkyboxEnabled reapplies settings to every inventory camera. Configs and buffers live in two
 * parallel lists aligned by index, so they are only changed together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace XRTwin.AppLogic.Scene.Cameras
{
    public class CameraRenderSettings
    {
        /// <summary>
        /// Alpha is zero; ApplySettingsToCamera assigns this background even when the skybox clear
        /// is chosen.
        /// </summary>
        public static readonly Color CLEAR_COLOR = new Color(0.22f, 0.22f, 0.22f, 0f);

        /// <summary>
        /// Starts as a default struct, so both flags are false until set: cameras get a solid
        /// colour clear and any occlusion component is disabled.
        /// </summary>
        private Settings m_settings;
        private readonly CameraInventory m_inventory;

        private readonly List<CommandBufferConfig> m_commandBufferConfigs;
        /// <summary>
        /// Entry i holds the buffers created by m_commandBufferConfigs[i], keyed by camera. Every
        /// inventory camera is expected to have a key in every entry, because removal looks buffers
        /// up without checking.
        /// </summary>
        private readonly List<Dictionary<Camera, CommandBuffer>> m_buffers;

        public delegate CommandBuffer CommandBufferCreatorDelegate(Camera p_camera);
        public delegate void CommandBufferDestructorDelegate(Camera p_camera, CommandBuffer p_buffer);

        public bool ShadowsEnabled
        {
            get { return m_settings.shadowsEnabled; }
            set
            {
                m_settings.shadowsEnabled = value;
                SettingsChanged();
            }
        }

        public bool SkyboxEnabled
        {
            get { return m_settings.skyboxEnabled; }
            set
            {
                m_settings.skyboxEnabled = value;
                SettingsChanged();
            }
        }

        public CameraRenderSettings(CameraInventory p_inventory)
        {
            m_inventory = p_inventory;

            p_inventory.CameraDataAdded += OnCameraAdded;
            p_inventory.CameraDataRemoved += OnCameraRemoved;

            m_commandBufferConfigs = new List<CommandBufferConfig>();
            m_buffers = new List<Dictionary<Camera, CommandBuffer>>();
        }

        /// <summary>
        /// Buffers are made at once for cameras already in the inventory; later cameras get theirs
        /// in OnCameraAdded. Dictionary.Add throws if the inventory lists the same camera twice.
        /// </summary>
        public void AddCommandBufferConfiguration(CommandBufferConfig p_config)
        {
            m_commandBufferConfigs.Add(p_config);

            Dictionary<Camera, CommandBuffer> bufferConfig = new Dictionary<Camera, CommandBuffer>();
            foreach (CameraData cameraData in m_inventory.Inventory)
            {
                CommandBuffer buffer = p_config.creator(cameraData.Camera);
                bufferConfig.Add(cameraData.Camera, buffer);
            }
            m_buffers.Add(bufferConfig);
        }

        /// <summary>
        /// IndexOf relies on CommandBufferConfig.Equals, so a config with the same creator and
        /// destructor delegates finds the first registration. Each current camera's buffer goes to
        /// the destructor before both parallel entries are removed at that index. With no match it
        /// returns false and changes nothing.
        /// </summary>
        public bool RemoveCommandBufferConfiguration(CommandBufferConfig p_config)
        {
            int configIndex = m_commandBufferConfigs.IndexOf(p_config);
            if (configIndex == -1)
            {
                return false;
            }

            foreach (CameraData cameraData in m_inventory.Inventory)
            {
                CommandBuffer buffer = m_buffers[configIndex][cameraData.Camera];
                p_config.destructor(cameraData.Camera, buffer);
            }

            m_commandBufferConfigs.RemoveAt(configIndex);
            m_buffers.RemoveAt(configIndex);

            return true;
        }

        private void OnCameraAdded(IReadOnlyList<CameraData> p_datas)
        {
            foreach (CameraData cameraData in p_datas)
            {
                Camera camera = cameraData.Camera;
                ApplySettingsToCamera(camera);

                for (int i = 0; i < m_commandBufferConfigs.Count; i++)
                {
                    CommandBufferConfig config = m_commandBufferConfigs[i];
                    Dictionary<Camera, CommandBuffer> bufferConfig = m_buffers[i];

                    CommandBuffer buffer = config.creator(camera);
                    bufferConfig.Add(camera, buffer);
                }
            }
        }

        /// <summary>
        /// Buffers are destroyed and dropped from every config's dictionary; the camera's render
        /// settings are left as they were.
        /// </summary>
        private void OnCameraRemoved(IReadOnlyList<CameraData> p_datas)
        {
            foreach (CameraData cameraData in p_datas)
            {
                Camera camera = cameraData.Camera;

                for (int i = 0; i < m_commandBufferConfigs.Count; i++)
                {
                    CommandBufferConfig config = m_commandBufferConfigs[i];
                    Dictionary<Camera, CommandBuffer> bufferConfig = m_buffers[i];
                    CommandBuffer buffer = m_buffers[i][camera];

                    config.destructor(camera, buffer);
                    bufferConfig.Remove(camera);
                }
            }
        }

        private void SettingsChanged()
        {
            foreach (CameraData cameraData in m_inventory.Inventory)
            {
                Camera camera = cameraData.Camera;
                ApplySettingsToCamera(camera);
            }
        }

        /// <summary>
        /// Only the occlusion component's enabled flag follows shadowsEnabled, and only when the
        /// camera has one.
        /// </summary>
        private void ApplySettingsToCamera(Camera p_camera)
        {
            if (p_camera.TryGetComponent(out AmplifyOcclusionEffect ambientOcccluson))
            {
                ambientOcccluson.enabled = m_settings.shadowsEnabled;
            }

            p_camera.clearFlags = m_settings.skyboxEnabled ? CameraClearFlags.Skybox : CameraClearFlags.SolidColor;
            p_camera.backgroundColor = CLEAR_COLOR;
        }

        private struct Settings
        {
            public bool shadowsEnabled;
            public bool skyboxEnabled;
        }

        public struct CommandBufferConfig
        {
            public CommandBufferCreatorDelegate creator;
            public CommandBufferDestructorDelegate destructor;

            /// <summary>
            /// Equality is by delegate value, so two separate struct values built from the same
            /// methods on the same targets compare equal.
            /// </summary>
            public override bool Equals(object p_other)
            {
                if (p_other == null || !(p_other is CommandBufferConfig))
                {
                    return false;
                }

                CommandBufferConfig otherConfig = (CommandBufferConfig)p_other;
                return creator == otherConfig.creator && destructor == otherConfig.destructor;
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(creator, destructor);
            }
        }
    }
}
