<?xml version="1.0" encoding="utf-8"?>
<MyObjectBuilder_VSFiles xmlns:xsd="http://www.w3.org/2001/XMLSchema" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance">
  <VisualScript>
    <Interface>VRage.Game.VisualScripting.IMyStateMachineScript</Interface>
    <DependencyFilePaths />
    <Nodes />
    <Name>{MissionName}_Start</Name>
  </VisualScript>
</MyObjectBuilder_VSFiles>
