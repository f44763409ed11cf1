/*
 * Aligns a device's coordinate frame with a world frame in a Unity scene by moving either the
 * device reference transform or the world reference transform. In THREE_POINTS mode,
 * NewCalibrationPoint records three pairs of world and device positions. After the third pair it
 * builds a frame from each triple and calls Calibrate. In FRAME mode, Calibrate compares the world
 * poses of worldNode and deviceNode directly, and can repeat every calibTimestep milliseconds. The
 * resulting pose can be saved to and reloaded from a small XML file as seven invariant-culture
 * numbers.
 */
using System;
using UnityEngine;

using System.IO;
using System.Text;
using System.Xml;
using System.Globalization;
using System.Threading.Tasks;

namespace RalmeTor.Core.Utils
{
    public class XdeCalibrationTool : MonoBehaviour
    {
        public enum CalibrationMode
        {
            THREE_POINTS,
            FRAME
        }

        public CalibrationMode mode;

        /// <summary>
        /// used in THREE_POINTS calibration mode
        /// </summary>
        public Transform[] worldNodes = new Transform[3];

        /// <summary>
        /// Filled in pairs at index calibrationPointId, so slot i of both arrays comes from the
        /// same sampling moment; Calibrate reads all three slots of each.
        /// </summary>
        protected Vector3[] worldNodePoints = new Vector3[3];
        protected Vector3[] deviceNodePoints = new Vector3[3];

        /// <summary>
        /// used in FRAME calibration mode
        /// </summary>
        public Transform worldNode;
        [Tooltip("Move the device ref or the world ref")]
        public bool moveDeviceRef = true;
        public Transform worldRef;        //!< the object to connct to
        public Transform deviceNode;    //!< the object of the device
        public Transform deviceRef;        //!< the object to move

        /// <summary>
        /// Next slot to fill, from 0 to 2 while sampling; it returns to 0 once the third point
        /// triggers calibration.
        /// </summary>
        protected int calibrationPointId = 0;
        public bool enableAtStart = true;
        protected bool isEnabled;

        public int CalibrationPointId {
            get { return calibrationPointId; }
        }
        /// <summary>
        /// Subscribers receive the index of the next point to be sampled, raised after each stored
        /// point and after each reset.
        /// </summary>
        public delegate void CalibrationPointHandler(int id);
        public event CalibrationPointHandler CalibrationPoint;

        public bool IsEnabled { get { return isEnabled; } }
        public string calibFile = "";
        [Tooltip("An optional model to show/hide")]
        public Transform model;

        // For the continuous calibration process
        [Tooltip("In FRAME mode, check this to continuously call Calibrate")]
        public bool continuousCalib;
        [Tooltip("With continuous FRAME calibration, the time delay between each call to Calibrate, in ms")]
        public int calibTimestep = 1000; // time delay in ms

        #region UNITY
        private void Awake()
        {
            // Set in Awake so that Start already sees the configured value when it decides whether
            // to launch the continuous loop.
            isEnabled = enableAtStart;
        }
        private void Start()
        {
            StartContinuousCalib();
        }
        #endregion

        public void ResetCalibrationPoints()
        {
            calibrationPointId = 0;
            if (CalibrationPoint != null) CalibrationPoint(calibrationPointId);
        }

        public void EnableOrDisableCalibration()
        {
            // Each change re-runs StartContinuousCalib, which only launches a loop if the new
            // state is enabled, continuous and FRAME mode.
            isEnabled = !isEnabled;
            StartContinuousCalib();
        }
        public void EnableCalibration(bool enable)
        {
            isEnabled = enable;
            StartContinuousCalib();
        }

        /// <summary>
        /// Store a calibration point
        /// </summary>
        virtual public void NewCalibrationPoint()
        {
            if (!isEnabled) return;
            if (mode != CalibrationMode.THREE_POINTS) return;

            Debug.Log("Calibration point id " + calibrationPointId);
            // A missing world node contributes the origin, so the pair is still stored and the
            // count still advances.
            worldNodePoints[calibrationPointId] = worldNodes[calibrationPointId] != null ?
                worldNodes[calibrationPointId].position : Vector3.zero;
            deviceNodePoints[calibrationPointId] = deviceNode.position;

            calibrationPointId++;

            // Trace: the third call raises the id to 3, which is at least 3, so Calibrate runs and
            // the reset raises the event with 0. The line below then raises it with 0 a second
            // time.
            if (calibrationPointId >= deviceNodePoints.Length)
            {
                Calibrate();
                ResetCalibrationPoints();
            }

            if (CalibrationPoint != null) CalibrationPoint(calibrationPointId);
        }

        /// <summary>
        /// compute the new transformation for the selected refNode.
        /// </summary>
        virtual public void Calibrate()
        {
            // Disabled calibration leaves both reference transforms untouched, including calls
            // from the continuous loop.
            if (!isEnabled) return;

            xde.unity.math.Displacement wR = xde.unity.math.Displacement.identity;
            xde.unity.math.Displacement dR = xde.unity.math.Displacement.identity;

            switch (mode)
            {
                case CalibrationMode.THREE_POINTS:
                    wR = ComputeFrame(worldNodePoints[0], worldNodePoints[1], worldNodePoints[2]);
                    dR = ComputeFrame(deviceNodePoints[0], deviceNodePoints[1], deviceNodePoints[2]);
                    break;
                case CalibrationMode.FRAME:
                    // compute offset between the first nodes
                    wR = worldNode != null ? xde.unity.math.Displacement.FromTransformWorld(worldNode) : xde.unity.math.Displacement.identity;
                    dR = xde.unity.math.Displacement.FromTransformWorld(deviceNode);
                    break;
            }

            if (moveDeviceRef)
            {
                // Composes the world frame with the inverse of the device frame and with
                // deviceRef's current world pose, then writes the product back as deviceRef's new
                // world pose.
                xde.unity.math.Displacement offset = wR * dR.inverse * xde.unity.math.Displacement.FromTransformWorld(deviceRef);
                offset.ToTransformWorld(deviceRef);
            }
            else
            {
                // Unlike the device branch, a null worldRef is skipped silently and nothing moves.
                if (worldRef != null)
                {
                    // Mirror of the device branch: the device frame composed with the inverse
                    // world frame is applied to worldRef instead.
                    xde.unity.math.Displacement offset = dR * wR.inverse * xde.unity.math.Displacement.FromTransformWorld(worldRef);
                    offset.ToTransformWorld(worldRef);
                }
            }
        }
        /// <summary>
        /// Origin is p1, forward runs from p1 toward p2, and up is the normal of the plane of the
        /// three points. Coincident or collinear points leave no defined plane, so the frame is
        /// then meaningless.
        /// </summary>
        private xde.unity.math.Displacement ComputeFrame(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            Vector3 p21 = p2 - p1;
            Vector3 p31 = p3 - p1;

            // First axis
            Vector3 v1 = p21;
            v1.Normalize();
            // Second axis
            Vector3 v2 = Vector3.Cross(v1, p31);
            v2.Normalize();

            // v2 is already perpendicular to v1, so the rotation's z axis lies exactly along v1
            // and its y axis along v2.
            Quaternion wRd = Quaternion.LookRotation(v1, v2);

            return new xde.unity.math.Displacement(p1, wRd);
        }

        /// <summary>
        /// Export calibration to the calibration file
        /// </summary>
        public bool ExportCalibration()
        {
            // An empty path returns false without creating any file.
            if (calibFile.Length == 0) return false;

            using (StreamWriter stream = new StreamWriter(calibFile))
            {
                StringBuilder line = new StringBuilder();

                stream.WriteLine("<Calibration>");
                // Produces one element such as position = "1 2 3 0 0 0 1". The flag picks which
                // transform is saved, and ImportCalibration uses the same flag, so it must match
                // between export and import.
                line.Append("  <Device").Append(" ").Append("position").Append(" = \"" + TransformToString(moveDeviceRef ? deviceRef : worldRef) + "\"").Append("/>");
                stream.WriteLine(line.ToString());
                stream.WriteLine("</Calibration>");
            }

            return true;
        }

        /// <summary>
        /// Import calibration from the calibration file
        /// </summary>
        public bool ImportCalibration()
        {
            if (calibFile.Length == 0 || !File.Exists(calibFile)) return false;

            XmlDocument doc = new XmlDocument();
            // Without a resolver, external DTDs and entities referenced by the file are not
            // fetched.
            doc.XmlResolver = null;
            doc.Load(calibFile);

            var root = doc.DocumentElement;

            // The root must be named Calibration and contain a Device element; otherwise node or
            // dev is null and the next access throws NullReferenceException.
            XmlNode node = root.SelectSingleNode("/Calibration");
            XmlNode dev = node["Device"]; // the first device

            // Split on single spaces, so the attribute must hold exactly the seven numbers
            // separated by one space each.
            string[] widthString = dev.Attributes["position"].Value.Split(' ');

            StringToTransform(widthString, moveDeviceRef ? deviceRef : worldRef);

            return true;
        }
        private string TransformToString(Transform t)
        {
            StringBuilder line = new StringBuilder();
            xde.unity.math.Displacement d = xde.unity.math.Displacement.FromTransformWorld(t);
            // Order is position x y z, then rotation x y z w. The invariant culture keeps the
            // decimal point independent of the system locale, matching the parsing in
            // StringToTransform.
            line.Append(d.position.x.ToString(CultureInfo.InvariantCulture.NumberFormat)).Append(" ")
                .Append(d.position.y.ToString(CultureInfo.InvariantCulture.NumberFormat)).Append(" ")
                .Append(d.position.z.ToString(CultureInfo.InvariantCulture.NumberFormat)).Append(" ")
                .Append(d.rotation.x.ToString(CultureInfo.InvariantCulture.NumberFormat)).Append(" ")
                .Append(d.rotation.y.ToString(CultureInfo.InvariantCulture.NumberFormat)).Append(" ")
                .Append(d.rotation.z.ToString(CultureInfo.InvariantCulture.NumberFormat)).Append(" ")
                .Append(d.rotation.w.ToString(CultureInfo.InvariantCulture.NumberFormat));

            return line.ToString();
        }

        private void StringToTransform(string[] data, Transform t)
        {
            // Fewer than seven tokens throws IndexOutOfRangeException, and a non-numeric token
            // throws FormatException, before the transform is changed.
            float px = float.Parse(data[0], CultureInfo.InvariantCulture.NumberFormat);
            float py = float.Parse(data[1], CultureInfo.InvariantCulture.NumberFormat);
            float pz = float.Parse(data[2], CultureInfo.InvariantCulture.NumberFormat);
            float rx = float.Parse(data[3], CultureInfo.InvariantCulture.NumberFormat);
            float ry = float.Parse(data[4], CultureInfo.InvariantCulture.NumberFormat);
            float rz = float.Parse(data[5], CultureInfo.InvariantCulture.NumberFormat);
            float rw = float.Parse(data[6], CultureInfo.InvariantCulture.NumberFormat);

            xde.unity.math.Displacement d = new xde.unity.math.Displacement(px, py, pz, rx, ry, rz, rw);
            d.ToTransformWorld(t);
        }

        #region EVENTS
        public void ShowModel(bool show)
        {
            if (model == null)
                return;
            // Only MeshRenderer components are toggled, and by default GetComponentsInChildren
            // skips inactive children.
            var r = model.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer renderer in r)
            {
                renderer.enabled = show;
            }
        }

        // Executing a Task is an awaitable operation. A method can execute a task even without having to return a result
        async void StartContinuousCalib()
        {
            // Continuous calibration applies to FRAME mode only, because THREE_POINTS needs a
            // fresh set of sampled points for each calibration.
            if (isEnabled && continuousCalib && mode == CalibrationMode.FRAME)
            {
                await CalibEveryDtAsync();
            }
        }

        async Task CalibEveryDtAsync()
        {
            // Both flags are checked again after each wait. Turning either off ends the loop after
            // the pending wait, whose Calibrate call still runs but returns at once if disabled.
            while (isEnabled && continuousCalib)
            {
                await CalibInDtAsync();
            }
        }

        async Task CalibInDtAsync()
        {
            DateTime start = DateTime.Now;

            // Uses wall-clock time, so it ignores Time.timeScale. Example: calibTimestep 1000
            // gives roughly one calibration per second, rounded up to the next resumption after
            // the deadline.
            while ((DateTime.Now - start).TotalMilliseconds < calibTimestep)
            {
                // Yields each pass instead of blocking, so the loop resumes repeatedly until the
                // interval has elapsed.
                await Task.Yield();
            }

            Calibrate();
        }

        #endregion
    }
} // namespace
