namespace Calnelix.SDK.Projects.Configurations.Data.Tracking.VideoSources
{
    public enum FenranexVideoSource
    {
        /// <summary>
        /// Values are passed to native code, so none may change.
        /// </summary>
        SLTC_VIDEO_SIMULATOR = 0,
        SLTC_UEYE_CAMERA = 1,
        SLTC_VIDEO_FILE = 2,
        SLTC_KINECT_CAMERA = 3,
        SLTC_REMOTE_CAMERA = 4,
        SLTC_BASLER_CAMERA = 5,
        SLTC_DUO_MLX_CAMERA = 6,

        //NB the following constants are based on uEye models reference
        //they must be in the same order as uEye models reference
        SLTC_UEYE_3240_CAMERA = SLTC_UEYE_CAMERA + 9,
        SLTC_UEYE_3060_CAMERA = SLTC_UEYE_CAMERA + 10,
        SLTC_UEYE_3070_CAMERA = SLTC_UEYE_CAMERA + 11,

        //NB the following constants are based on Basler models reference
        //they must be in the same order as Basler models reference
        SLTC_BASLER_1920_CAMERA = SLTC_BASLER_CAMERA + 15,
        SLTC_BASLER_2040_CAMERA = SLTC_BASLER_1920_CAMERA + 1,

        SLTC_OPENCV_CAMERA = 100,

        /// <summary>
        /// Sizes are not in offset order, so each value is fixed by hand, e.g. 100 + 106 = 206 for
        /// 160x120.
        /// </summary>
        SLTC_SFPRO2_CAMERA_160x120 = SLTC_OPENCV_CAMERA + 106,
        SLTC_SFPRO2_CAMERA_320x180 = SLTC_OPENCV_CAMERA + 104,
        SLTC_SFPRO2_CAMERA_424x240 = SLTC_OPENCV_CAMERA + 100,
        SLTC_SFPRO2_CAMERA_640x360 = SLTC_OPENCV_CAMERA + 111,
        SLTC_SFPRO2_CAMERA_848x480 = SLTC_OPENCV_CAMERA + 110,
        SLTC_SFPRO2_CAMERA_960x544 = SLTC_OPENCV_CAMERA + 109,
        SLTC_SFPRO2_CAMERA_1280x720 = SLTC_OPENCV_CAMERA + 108,

        /// <summary>
        /// Front and back share the size suffix and differ by 100, e.g. 2104 versus 2004.
        /// </summary>
        SLTC_SFPRO_CAMERA_FRONT_320x180 = SLTC_OPENCV_CAMERA + 2004,
        SLTC_SFPRO_CAMERA_BACK_320x180 = SLTC_OPENCV_CAMERA + 1904,
        SLTC_SFPRO_CAMERA_FRONT_640x360 = SLTC_OPENCV_CAMERA + 2011,
        SLTC_SFPRO_CAMERA_BACK_640x360 = SLTC_OPENCV_CAMERA + 1911,
        SLTC_SFPRO_CAMERA_FRONT_1280x720 = SLTC_OPENCV_CAMERA + 2008,
        SLTC_SFPRO_CAMERA_BACK_1280x720 = SLTC_OPENCV_CAMERA + 1908,

        SLTC_MF_CAMERA = 300,
        SLTC_NDK_CAMERA = 400,

        SLTC_VIDEO_FILE_XVRAW = 666

    }
}
