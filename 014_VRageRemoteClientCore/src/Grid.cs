/*
 * Grid snapshots for a list view: every property except EntityId has a backing field and a setter
 * that stores the value and raises PropertyChanged only when it differs, so repeated refreshes
 * with identical data raise no events. DistanceToPlayer is the one property whose getter reshapes
 * the stored value. WorldGrids carries the list and WorldGridsResponse adds the response metadata.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace VRage.RemoteClient.Core
{
    public class Grid : BindableBase
    {
        /// <summary>
        /// Backing fields, each compared in its setter so that unchanged updates are suppressed.
        /// </summary>
        string m_displayName;

        string m_gridSize;

        int m_blocksCount;

        float m_mass;

        Position m_position;

        float m_linearSpeed;

        float m_distanceToPlayer;

        long m_ownerSteamId;

        string m_ownerDisplayName;

        bool m_isPowerSwitchOn;

        int m_PCU;

        /// <summary>
        /// Hidden from generated columns but kept as the identifier; setting it raises no
        /// notification.
        /// </summary>
        [Browsable(false)]
        public long EntityId { get; set; }

        [DisplayName("Name")]
        public string DisplayName 
        { 
            get { return m_displayName; }
            set { 
                // Ordinal string comparison: an equal string raises nothing, while null versus
                // empty counts as a change.
                if (m_displayName != value) {
                    m_displayName = value;
                    NotifyPropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// Size is carried as text, so any assigned label displays as it is.
        /// </summary>
        [DisplayName("Size")]
        public string GridSize
        {
            get { return m_gridSize; }
            set
            {
                if (m_gridSize != value)
                {
                    m_gridSize = value;
                    NotifyPropertyChanged("GridSize");
                }
            }
        }

        [DisplayName("Blocks")]
        public int BlocksCount
        {
            get { return m_blocksCount; }
            set
            {
                if (m_blocksCount != value)
                {
                    m_blocksCount = value;
                    NotifyPropertyChanged("BlocksCount");
                }
            }
        }

        /// <summary>
        /// Stored as float here, while Character and FloatingObject keep mass as double.
        /// </summary>
        public float Mass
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
        /// The DisplayName attribute only sets the header; the notification below must still name
        /// the property itself.
        /// </summary>
        [DisplayName("Distance from Player")]
        public float DistanceToPlayer
        {
            // Rounds to one decimal on read, so 1234.567 shows as 1234.6. The setter compares the
            // unrounded value, so going from 1234.56 to 1234.61 still notifies although both read
            // as 1234.6.
            get { return (float)Math.Round(m_distanceToPlayer, 1); }
            set
            {
                if (m_distanceToPlayer != value)
                {
                    m_distanceToPlayer = value;
                    NotifyPropertyChanged("DistanceToPlayer");
                }
            }
        }

        /// <summary>
        /// Hidden from display; the visible owner column is OwnerDisplayName, which is set and
        /// notified separately, so the two can disagree until both are assigned.
        /// </summary>
        [Browsable(false)]
        public long OwnerSteamId 
        {
            get { return m_ownerSteamId; }
            set 
            { 
                if(m_ownerSteamId != value)
                {
                    m_ownerSteamId = value;
                    NotifyPropertyChanged("OwnerSteamId");
                }
            }
        }

        [DisplayName("Owner")]
        public string OwnerDisplayName
        {
            get { return m_ownerDisplayName; }
            set
            {
                if (m_ownerDisplayName != value)
                {
                    m_ownerDisplayName = value;
                    NotifyPropertyChanged("OwnerDisplayName");
                }
            }
        }

        [DisplayName("Power Switch")]
        public bool IsPowerSwitchOn
        {
            get { return m_isPowerSwitchOn; }
            set
            {
                if (m_isPowerSwitchOn != value)
                {
                    m_isPowerSwitchOn = value;
                    NotifyPropertyChanged("IsPowerSwitchOn");
                }
            }
        }

        [DisplayName("PCU")]
        public int PCU
        {
            get { return m_PCU; }
            set
            {
                if (m_PCU != value)
                {
                    m_PCU = value;
                    NotifyPropertyChanged("PCU");
                }
            }
        }
    }

    public class WorldGrids
    {
        public List<Grid> Grids { get; set; }
    }

    public class WorldGridsResponse : RemoteResponseBase<WorldGrids>
    {

    }
}
