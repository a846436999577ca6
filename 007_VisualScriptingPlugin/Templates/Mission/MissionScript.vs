<?xml version="1.0" encoding="utf-8"?>
<MyObjectBuilder_VSFiles xmlns:xsd="http://www.w3.org/2001/XMLSchema" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance">
  <LevelScript>
    <Interface>VRage.Game.VisualScripting.IMyLevelScript</Interface>
    <DependencyFilePaths />
    <Nodes />
    <Name>{MissionName}_MS</Name>
  </LevelScript>
</MyObjectBuilder_VSFiles>
