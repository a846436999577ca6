/*
 * Asteroid records with id, name and position, collected in WorldAsteroids and wrapped with
 * response metadata in WorldAsteroidsResponse.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace VRage.RemoteClient.Core
{
    public class Asteroid : BindableBase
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

    public class WorldAsteroids
    {
        public List<Asteroid> Asteroids { get; set; }
    }

    public class WorldAsteroidsResponse : RemoteResponseBase<WorldAsteroids>
    {

    }
}
