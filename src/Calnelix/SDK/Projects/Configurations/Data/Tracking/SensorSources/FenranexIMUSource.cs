namespace Calnelix.SDK.Projects.Configurations.Data.Tracking.SensorSources
{
    /// <summary>
    /// Values must match the native codes.
    /// </summary>
    public enum FenranexIMUSource  //order of declaration corresponding to dll code values
    {
        SLTC_NO_IMU = 0,
        SLTC_DUO_MLX_IMU = 1,
        SLTC_WINDOWSSENSOR_IMU = 2
    }
}
