/*
 * Planet records with id, name and position, listed in WorldPlanets and wrapped with metadata in
 * WorldPlanetsResponse.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace VRage.RemoteClient.Core
{
    public class Planet : BindableBase
    {
        [DisplayName("Entity Id")]
        public long EntityId { get; set; }

        [DisplayName("Name")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Plain auto-property, so assigning it raises no change notification.
        /// </summary>
        public Position Position { get; set; }
    }

    public class WorldPlanets
    {
        public List<Planet> Planets { get; set; }
    }

    public class WorldPlanetsResponse: RemoteResponseBase<WorldPlanets>
    {
    }
}
