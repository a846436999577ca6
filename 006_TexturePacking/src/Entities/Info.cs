/*
 * Holds one entry that a view can show: an ID, a name, text content and an optional Job. Setting
 * Status also sets StatusColor from a static brush map shared by all instances.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace TexturePacking.Entities
{
    public class Info
    {
        /// <summary>
        /// Filled once by the static constructor and shared by all instances. Maps each status to
        /// the brush used to show it.
        /// </summary>
        private static Dictionary<InfoStatus, Brush> statusBrushes;

        private InfoStatus status;

        public int ID { get; set; }

        public string Name { get; set; }

        public string Content { get; set; }

        public Job Job { get; set; }

        /// <summary>
        /// True only while a Job is attached.
        /// </summary>
        public bool HasMenu
        {
            get
            {
                return Job != null;
            }
        }

        public InfoStatus Status
        {
            get
            {
                return this.status;
            }
            set
            {
                this.status = value;
                // Looks up the brush for the new status. A status with no entry in the map makes
                // the indexer throw KeyNotFoundException.
                this.StatusColor = statusBrushes[this.Status];
            }
        }

        public System.Windows.Media.Brush StatusColor { get; set; }

        /// <summary>
        /// Runs before the first instance is built, so the map is ready when the instance
        /// constructor sets Status.
        /// </summary>
        static Info()
        {
            statusBrushes = new Dictionary<InfoStatus, Brush>();
            statusBrushes.Add(InfoStatus.waiting, Brushes.Black);
            statusBrushes.Add(InfoStatus.running, Brushes.Chocolate);
            statusBrushes.Add(InfoStatus.finished, Brushes.DarkGreen);
            statusBrushes.Add(InfoStatus.error, Brushes.Red);
            statusBrushes.Add(InfoStatus.updated, Brushes.Blue);
        }

        public Info()
        {
            // Goes through the property rather than the field, so StatusColor starts as black.
            Status = InfoStatus.waiting;
            this.Content = string.Empty;
        }
    }
}
