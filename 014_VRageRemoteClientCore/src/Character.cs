/*
 * Character snapshots for a list view: mass, position and linear speed have setters that store the
 * value and raise PropertyChanged only when it differs, while id and name are plain
 * auto-properties. WorldCharacters carries the list and WorldCharactersResponse adds response
 * metadata.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace VRage.RemoteClient.Core
{
    public class Character : BindableBase
    {
        double m_mass;
        Position m_position;
        float m_linearSpeed;

        /// <summary>
        /// Shown under the header Id; assigning it raises no notification.
        /// </summary>
        [DisplayName("Id")]
        public long EntityId { get; set; }

        [DisplayName("Name")]
        public string DisplayName { get; set; }

        public double Mass 
        {   
            get => m_mass; 
            set
            {
                // Skipping equal values keeps periodic refreshes from firing events for unchanged
                // characters.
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
        /// The header reads Speed, but the event still names LinearSpeed.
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
    }

    public class WorldCharactersResponse : RemoteResponseBase<WorldCharacters>
    {

    }

    public class WorldCharacters
    {
        public List<Character> Characters { get; set; }
    }
}
