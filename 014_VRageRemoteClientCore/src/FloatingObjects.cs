/*
 * Floating object snapshots for a list view: kind, mass, position, speed and distance to player
 * have backing fields whose setters store and raise PropertyChanged only when the value differs,
 * while id and name are plain auto-properties that never notify. WorldFloatingObjects carries the
 * list and WorldFloatingObjectsResponse adds response metadata.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace VRage.RemoteClient.Core
{
    public class FloatingObject : BindableBase
    {
        float m_linearSpeed;

        Position m_position;

        float m_distanceToPlayer;

        double m_mass;

        string m_kind;

        /// <summary>
        /// Hidden from generated columns, but code can still use it as the object's key.
        /// </summary>
        [Browsable(false)]
        public long EntityId { get; set; }

        [DisplayName("Name")]
        public string DisplayName { get; set; }

        public string Kind
        {
            get { return m_kind; }
            set
            {
                // Strings compare by value, so reassigning equal text raises nothing; a change
                // from null to text counts as a change.
                if (m_kind != value)
                {
                    m_kind = value;
                    NotifyPropertyChanged("Kind");
                }
            }
        }

        public double Mass
        {
            get { return m_mass; }
            set
            {
                if (m_mass != value)
                {
                    m_mass = value;
                    NotifyPropertyChanged("Mass");
                }
            }
        }

        public Position Position
        {
            get { return m_position; }
            set
            {
                if (m_position != value)
                {
                    m_position = value;
                    NotifyPropertyChanged("Position");
                }
            }
        }

        /// <summary>
        /// The header reads Speed, yet the notification still names LinearSpeed, the property
        /// itself.
        /// </summary>
        [DisplayName("Speed")]
        public float LinearSpeed
        {
            get { return m_linearSpeed; }
            set
            {
                if (m_linearSpeed != value)
                {
                    m_linearSpeed = value;
                    NotifyPropertyChanged("LinearSpeed");
                }
            }
        }

        /// <summary>
        /// Hidden here and returned unrounded, unlike Grid, which shows the same distance rounded.
        /// </summary>
        [Browsable(false)]
        public float DistanceToPlayer
        {
            get { return m_distanceToPlayer; }
            set
            {
                if (m_distanceToPlayer != value)
                {
                    m_distanceToPlayer = value;
                    NotifyPropertyChanged("DistanceToPlayer");
                }
            }
        }
    }

    public class WorldFloatingObjects
    {
        public List<FloatingObject> FloatingObjects { get; set; }
    }

    public class WorldFloatingObjectsResponse : RemoteResponseBase<WorldFloatingObjects>
    {

    }
}
