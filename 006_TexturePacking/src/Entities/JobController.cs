/*
 * Queues texture-packing jobs and runs one at a time. A drop becomes one job per texture entry of
 * the active profile, and all of those jobs share the dropped files and two alpha masks. The head
 * of jobList is the running job. Its Finished or ErrorMessage event leads to CloseJobAndStartNext,
 * which unhooks the job, removes it and starts the next head. NoJob fires once the queue is empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using OpenCvSharp;

namespace TexturePacking.Entities
{
	class JobController
	{
		public event InfoEventHandler Message;
		public event InfoEventHandler NewJob;
		public event InfoEventHandler StartingJob;
		public event InfoEventHandler FinishedJob;
		public event InfoEventHandler ErrorJob;
		public event EventHandler NoJob;

		/// <summary>
		/// Jobs made by the latest drop that held files. The list is cleared on each such drop, and
		/// restarted jobs are not added.
		/// </summary>
		public List<Job> LastJobSequence { get; private set; }

		List<Job> jobList = new List<Job>();
		bool isJobRunning = false;
		int jobIDCounter = 0;

		public JobController()
		{
			LastJobSequence = new List<Job>();
		}

		public void NewDrop(List<string> files)
		{
			List<string> convertFiles = new List<string>();
			foreach (string file in files)
			{
				if (File.Exists(file))
					convertFiles.Add(file);
				else // Directory donut have file info so try to get the files under
				{
					var directory = new DirectoryInfo(file);
					NewDrop(directory.GetFiles().Select(f => f.FullName).ToList());
				}
			}
			if (convertFiles.Count > 0)
			{
				LastJobSequence.Clear();

				Mat alphaMat;
				Mat dilationAlphaMat;
				FindAlphaMask(convertFiles, out alphaMat, out dilationAlphaMat);

				// One job per texture entry. For example, three entries after counter 4 give jobs
				// 5, 6 and 7, all holding the same file list and mask objects.
				foreach (var texture in MySettingsProvider.Instance.Active.Textures)
				{
					++jobIDCounter;
					var job = new Job(jobIDCounter, convertFiles, texture, alphaMat, dilationAlphaMat);
					jobList.Add(job);
					NewEvent(job, NewJob);
					LastJobSequence.Add(job);
				}
			}
			// Only start when idle; otherwise the running job's completion pulls the next one.
			if (!isJobRunning)
				NextJob();
		}

		public void RestartJob(Job job)
		{
			jobList.Add(job);
			NewEvent(job, NewJob);
			if (!isJobRunning)
				NextJob();
		}

		/// <summary>
		/// Both masks are located with AlphamaskSuffix, each by its own GetAlphamaskMat call. The
		/// first gets one of two high-precision conversions depending on AlphamaskIsLinear, and the
		/// second is turned into a cutout at DilationThreshold.
		/// </summary>
		static void FindAlphaMask(List<string> allFiles, out Mat alphaMat, out Mat dilationAlphaMat)
		{
			alphaMat = GetAlphamaskMat(allFiles);
			if (alphaMat != null)
			{
				if (!MySettingsProvider.Instance.Active.AlphamaskIsLinear)
					PixelUtils.ConvertToLinearRGBSingleChannelHighP(ref alphaMat);
				else
					PixelUtils.ConvertSingleChannelToHighP(ref alphaMat);
			}

			dilationAlphaMat = GetAlphamaskMat(allFiles);
			if (dilationAlphaMat != null)
				PixelUtils.CreateCutoutAlpha(dilationAlphaMat, MySettingsProvider.Instance.Active.DilationThreshold);
		}

		/// <summary>
		/// Picks the first file whose name without extension ends with AlphamaskSuffix; e.g. suffix
		/// "_a" picks "wall_a.png" over "wall_d.png". With no match it returns null, and with an
		/// empty suffix the first file is used.
		/// </summary>
		static Mat GetAlphamaskMat(List<string> allFiles)
		{
			string alphaSourceFile = null;
			var settings = MySettingsProvider.Instance.Active;
			if (settings.AlphamaskSuffix != String.Empty)
			{
				foreach (var file in allFiles)
				{
					alphaSourceFile = Path.GetFileNameWithoutExtension(file);
					if (alphaSourceFile.EndsWith(settings.AlphamaskSuffix))
					{
						alphaSourceFile = file;
						break;
					}
					alphaSourceFile = String.Empty;
				}
			}
			else
				alphaSourceFile = allFiles.First();

			if (String.IsNullOrEmpty(alphaSourceFile))
				return null;
			return PixelUtils.CreateSingleChannel(alphaSourceFile, settings.AlphamaskMode);
		}

		/// <summary>
		/// Handlers are attached before Start so no event from the job is missed.
		/// </summary>
		void StartJob(Job job)
		{
			isJobRunning = true;

			NewEvent(job, StartingJob);
			job.StatusMessage += job_StatusMessage;
			job.ErrorMessage += job_ErrorMessage;
			if (MySettingsProvider.Instance.LocalSettings.Verbose)
				job.VerboseMessage += job_VerboseMessage;
			job.Finished += job_Finished;

			job.Start();
		}


		void NextJob()
		{
			if (jobList.Count > 0)
				StartJob(jobList[0]);
			else if (NoJob != null)
				NoJob(this, new EventArgs());
		}

		/// <summary>
		/// Unhooking lets a job passed back to RestartJob be hooked again without duplicate
		/// handlers.
		/// </summary>
		void CloseJobAndStartNext(Job job)
		{
			isJobRunning = false;
			job.StatusMessage -= job_StatusMessage;
			job.ErrorMessage -= job_ErrorMessage;
			if (MySettingsProvider.Instance.LocalSettings.Verbose)
				job.VerboseMessage -= job_VerboseMessage;
			job.Finished -= job_Finished;

			jobList.Remove(job);
			NextJob();
		}

		void NewEvent(Job job, InfoEventHandler infoEvent, string content = null)
		{
			if (infoEvent != null)
			{
				infoEvent(this, new InfoEventArgs(job.ID, job.OutputFile, job, content));
			}
		}

		void job_ErrorMessage(object sender, NewMessageEventArgs e)
		{
			var job = (Job)sender;
			NewEvent(job, Message, e.Content);
			NewEvent(job, ErrorJob, e.Content);
			CloseJobAndStartNext(job);
		}

		void job_StatusMessage(object sender, NewMessageEventArgs e)
		{
			NewEvent((Job)sender, Message, e.Content);
		}

		void job_VerboseMessage(object sender, NewMessageEventArgs e)
		{
			NewEvent((Job)sender, Message, e.Content);
		}

		void job_Finished(object sender, EventArgs e)
		{
			var job = (Job)sender;
			NewEvent(job, FinishedJob);
			CloseJobAndStartNext(job);
		}
	}
}
