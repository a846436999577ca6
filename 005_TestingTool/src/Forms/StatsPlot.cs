/*
 * Loads two '|'-separated stats files from a case folder, one for the stored result and one for
 * the last test run, and charts one metric column at a time as two line series. The constructor
 * builds the controls and calls InitStats, which parses both files into per-metric sample lists,
 * works out per-metric means and a relative mean difference, and plots the first metric. The
 * Previous and Next buttons move a shared current-metric index with wraparound and replot through
 * PlotStats, which reads the lists filled by InitStats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Globalization;

namespace TestingTool.Forms
{
    public partial class StatsPlot : Form
    {
        /// <summary>
        /// Folder that holds the stats files; the constructor sets it before InitStats reads from
        /// it.
        /// </summary>
        public String CasePath;
        /// <summary>
        /// Index of the metric column on screen; it starts at 0, so the first plot shows the first
        /// column.
        /// </summary>
        private int m_currentStat;
        private String[] m_headers;

        /// <summary>
        /// The outer index is the metric column and the inner index is the sample row, as InitStats
        /// fills them.
        /// </summary>
        List<List<double>> m_stats_last_test_run; 
        List<List<double>> m_stats_result;
        List<double> m_stats_mean_last_test_run;
        List<double> m_stats_mean_result;
        /// <summary>
        /// Per metric, the absolute difference of the two means divided by the absolute
        /// stored-result mean; the chart title shows it as the distance.
        /// </summary>
        List<double> m_stats_mean_comparison;
        List<double> m_stats_distance_curve_squared;

        public StatsPlot(String casePath)
        {
            InitializeComponent();
            CasePath = casePath;
            // Does nothing when either stats file is missing, leaving the lists null, so
            // navigation buttons then do nothing.
            InitStats();
        }

        private void PreviousStatButton_Click(object sender, EventArgs e)
        {
            if (m_headers == null) return;
            m_currentStat--;

            // Wraps backwards: stepping from 0 gives -1, which jumps to the last header, e.g.
            // index 3 when there are 4 headers.
            if (m_currentStat <= -1) {
                m_currentStat = m_headers.Length-1;
            }

            PlotStats();
        }

        private void NextStatButton_Click(object sender, EventArgs e)
        {
            if (m_headers == null) return;
            m_currentStat++;

            // Wraps forwards: stepping past the last header goes back to 0, e.g. index 3 becomes 0
            // when there are 3 headers.
            if (m_currentStat >= m_headers.Length) {
                m_currentStat = 0;
            }

            PlotStats();
        }

        private void PlotStats()
        {
            statsGraph.Series["Original Result"].Points.Clear();
            statsGraph.Series["Last Test Run"].Points.Clear();

            statsGraph.Titles["StatsTitle"].Text = m_headers[m_currentStat] + " distance: " + m_stats_mean_comparison[m_currentStat].ToString();
            statsGraph.Series["Original Result"].LegendText = "Original Result mean: " + m_stats_mean_result[m_currentStat].ToString();
            statsGraph.Series["Last Test Run"].LegendText = "Last Test Run mean: " + m_stats_mean_last_test_run[m_currentStat].ToString();

            // Plots as many points as the longer sample list holds and pads the shorter series
            // with 0.0; with 5 and 3 samples, points 3 and 4 of the shorter series are zeros.
            int max_samples = Math.Max(m_stats_result[m_currentStat].Count, m_stats_last_test_run[m_currentStat].Count);
            for (int sample = 0; sample < max_samples; ++sample)
            {
                statsGraph.Series["Original Result"].Points.AddXY(sample, sample <= m_stats_result[m_currentStat].Count - 1 ? m_stats_result[m_currentStat][sample] : 0.0);
                statsGraph.Series["Last Test Run"].Points.AddXY(sample, sample <= m_stats_last_test_run[m_currentStat].Count - 1 ? m_stats_last_test_run[m_currentStat][sample] : 0.0);
            }
        }

        private void InitStats()
        {
            // Both files must exist; each name is a filename from application settings with a
            // "stats_" prefix and a ".txt" suffix.
            if (File.Exists(Path.Combine(CasePath, "stats_" + Properties.Settings.Default.LastTestRunResultFilename + ".txt")) 
                && File.Exists(Path.Combine(CasePath, "stats_" + Properties.Settings.Default.TestResultFilename + ".txt")))
            {
                String[] last_test_stats = File.ReadAllLines(Path.Combine(CasePath, "stats_" + Properties.Settings.Default.LastTestRunResultFilename + ".txt"));
                // The first line holds the metric names separated by '|'; each later line is one
                // sample with one value per column.
                m_headers = last_test_stats[0].Split('|');
                m_stats_last_test_run = new List<List<double>>(m_headers.Length);

                for (int metric = 0; metric < m_headers.Length; ++metric) {
                    m_stats_last_test_run.Add(new List<double>(last_test_stats.Length-1));
                }

                for (int sample = 1; sample < last_test_stats.Length; ++sample)
                {
                    String[] last_test_metrics_line = last_test_stats[sample].Split('|');
                    for (int metric = 0; metric < last_test_metrics_line.Length; ++metric) {
                        // Values parse with the invariant culture, so '.' is the decimal point on
                        // any locale; a value that does not parse throws.
                        m_stats_last_test_run[metric].Add(double.Parse(last_test_metrics_line[metric], CultureInfo.InvariantCulture));
                    }
                }

                String[] result_stats = File.ReadAllLines(Path.Combine(CasePath, "stats_" + Properties.Settings.Default.TestResultFilename + ".txt"));

                // m_headers ends up holding the stored-result file's headers, and these drive the
                // title and the navigation.
                m_headers = result_stats[0].Split('|');
                m_stats_result = new List<List<double>>(m_headers.Length);

                for (int metric = 0; metric < m_headers.Length; ++metric) {
                    m_stats_result.Add(new List<double>(result_stats.Length - 1));
                }

                for (int sample = 1; sample < result_stats.Length; ++sample)
                {
                    String[] metrics_line = result_stats[sample].Split('|');
                    for (int metric = 0; metric < metrics_line.Length; ++metric) {
                        m_stats_result[metric].Add(double.Parse(metrics_line[metric], CultureInfo.InvariantCulture));
                    }
                }

                m_stats_mean_result = new List<double>();
                m_stats_mean_last_test_run = new List<double>();
                m_stats_distance_curve_squared = new List<double>();
                m_stats_mean_comparison = new List<double>();

                // Each mean is a sum divided by a sample count; e.g. stored samples 2 and 4 give a
                // mean of 3, and a last-run mean of 3.3 then gives a comparison of 0.3 / 3 = 0.1.
                for (int metric = 0; metric < m_stats_result.Count; ++metric)
                {
                    double mean_result = 0.0;
                    double mean_last_test_run = 0.0;
                    double distance_squared = 0.0;

                    for (int sample = 0; sample < m_stats_result[metric].Count; ++sample) {
                        mean_result += m_stats_result[metric][sample];
                    }

                    for (int sample = 0; sample < m_stats_last_test_run[metric].Count; ++sample) {
                        mean_last_test_run += m_stats_last_test_run[metric][sample];
                    }

                    // Squared differences cover only the sample indices present in both lists.
                    for (int sample = 0; sample < Math.Min(m_stats_last_test_run[metric].Count, m_stats_result[metric].Count); ++sample)
                    {
                        distance_squared += (m_stats_result[metric][sample] - m_stats_last_test_run[metric][sample])
                                          * (m_stats_result[metric][sample] - m_stats_last_test_run[metric][sample]);
                    }

                    mean_result /= m_stats_result[metric].Count;
                    mean_last_test_run /= m_stats_last_test_run[metric].Count;
                    distance_squared /= m_stats_result[metric].Count * m_stats_last_test_run[metric].Count;

                    m_stats_mean_result.Add(mean_result);
                    m_stats_mean_last_test_run.Add(mean_last_test_run);
                    m_stats_distance_curve_squared.Add(distance_squared);
                    m_stats_mean_comparison.Add(Math.Abs(mean_result - mean_last_test_run) / Math.Abs(mean_result));
                }

                // Shows metric 0 because m_currentStat still holds its default value here.
                PlotStats();
            }
        }
    }
}
