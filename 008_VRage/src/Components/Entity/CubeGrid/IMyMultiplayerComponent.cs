namespace VRage.Components.Entity.CubeGrid
{
    public interface IMyMultiplayerComponent
    {
        //Some component needs to be streamed by another (like MultiplayerModelComponent is streamed by the ModelCompoent)
        //In such a case, we need to notify the streaming component to serialize its state on the server.
        bool ShouldStreamEntityObjectBuilder { get; set; }
    }
}
