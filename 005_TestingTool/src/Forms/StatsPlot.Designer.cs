using System.ComponentModel;
using System.Windows.Forms;

namespace TestingTool.Forms
{
    partial class StatsPlot
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Series series2 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Title title1 = new System.Windows.Forms.DataVisualization.Charting.Title();
            this.statsGraph = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.PreviousStatButton = new System.Windows.Forms.Button();
            this.NextStatButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.statsGraph)).BeginInit();
            this.SuspendLayout();
            // 
            // statsGraph
            // 
            chartArea1.Name = "ChartArea1";
            this.statsGraph.ChartAreas.Add(chartArea1);
            legend1.Name = "Legend1";
            this.statsGraph.Legends.Add(legend1);
            this.statsGraph.Location = new System.Drawing.Point(1, 1);
            this.statsGraph.Name = "statsGraph";
            series1.ChartArea = "ChartArea1";
            series1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
            series1.Legend = "Legend1";
            series1.Name = "Original Result";
            series2.ChartArea = "ChartArea1";
            series2.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
            series2.Legend = "Legend1";
            series2.Name = "Last Test Run";
            this.statsGraph.Series.Add(series1);
            this.statsGraph.Series.Add(series2);
            this.statsGraph.Size = new System.Drawing.Size(780, 421);
            this.statsGraph.TabIndex = 0;
            this.statsGraph.Text = "Stats Plot";
            title1.Alignment = System.Drawing.ContentAlignment.TopCenter;
            title1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            title1.Name = "StatsTitle";
            title1.Text = "StatsTitle";
            this.statsGraph.Titles.Add(title1);
            // 
            // PreviousStatButton
            // 
            this.PreviousStatButton.Location = new System.Drawing.Point(518, 12);
            this.PreviousStatButton.Name = "PreviousStatButton";
            this.PreviousStatButton.Size = new System.Drawing.Size(121, 23);
            this.PreviousStatButton.TabIndex = 1;
            this.PreviousStatButton.Text = "Previous";
            this.PreviousStatButton.UseVisualStyleBackColor = true;
            this.PreviousStatButton.Click += new System.EventHandler(this.PreviousStatButton_Click);
            // 
            // NextStatButton
            // 
            this.NextStatButton.Location = new System.Drawing.Point(645, 12);
            this.NextStatButton.Name = "NextStatButton";
            this.NextStatButton.Size = new System.Drawing.Size(121, 23);
            this.NextStatButton.TabIndex = 2;
            this.NextStatButton.Text = "Next";
            this.NextStatButton.UseVisualStyleBackColor = true;
            this.NextStatButton.Click += new System.EventHandler(this.NextStatButton_Click);
            // 
            // StatsPlot
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(782, 422);
            this.Controls.Add(this.NextStatButton);
            this.Controls.Add(this.PreviousStatButton);
            this.Controls.Add(this.statsGraph);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StatsPlot";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "StatsPlot";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.statsGraph)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataVisualization.Charting.Chart statsGraph;
        private Button PreviousStatButton;
        private Button NextStatButton;
    }
}
