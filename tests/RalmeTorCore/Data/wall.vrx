<?xml version="1.0" encoding="utf-8"?>
<MiddleVR>
  <DeviceManager>
    <Driver Type="Tracking">
      <Tracker Name="Tracking0" Up="Z" NeutralPosition="0,0,1.7" />
    </Driver>
  </DeviceManager>
  <DisplayManager>
    <Node3D Name="Wall" Parent="None" PositionLocal="1,2,0" OrientationLocal="0,0,0,1" />
    <Node3D Name="Head" Parent="Wall" PositionLocal="0,0,1.7" Tracker="Tracking0.Tracker3" />
    <Screen Name="Screen0" Parent="Wall" PositionLocal="0,1,1.5" Width="4" Height="2.5" />
    <CameraStereo Name="Eyes" Parent="Head" VerticalFOV="50" AspectRatio="1.6" Near="0.1" Far="100" InterEyeDistance="0.064" Screen="Screen0" />
    <Viewport Name="Viewport0" Camera="Eyes" Left="0" Top="0" Width="1920" Height="1200" Stereo="1" StereoMode="0" />
  </DisplayManager>
</MiddleVR>
