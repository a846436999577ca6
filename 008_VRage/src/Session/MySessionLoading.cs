/*
 * Tracks the asynchronous load steps a session must finish before it counts as loaded, and reports
 * loading progress steps. Callers register steps with WaitForStep, and non-progress steps report
 * back through ProgressEvent. When no step remains pending and the session state is Loaded,
 * OnLoaded fires and a forced full garbage collection runs. MyLoadingProgressStep is a counted
 * step whose Start and FinishStep raise static activation and deactivation events for observers.
 */
using System;
using System.Collections.Generic;
using VRage.Engine;
using VRage;
using VRage.Logging;
using VRage.Scene;
using VRage.Utils;

namespace VRage.Session
{
    internal class MySessionLoadException : Exception
    {
        public MySessionLoadException(string message) :
            base(message)
        {
        }
    }

    public abstract class MySessionLoading
    {
        public abstract MySession LoadingSession { get; }
        /// <summary>
        /// Holds both ordinary load steps and progress steps, but only ordinary steps are removed
        /// automatically when they complete.
        /// </summary>
        private readonly List<IMyAsyncSessionLoadStep> m_pendingSteps = new List<IMyAsyncSessionLoadStep>();
        public IReadOnlyList<IMyAsyncSessionLoadStep> PendingSteps => m_pendingSteps;

        public static MySessionLoading Static { get; protected set; }

        public static bool IsLoaded()
        {
            // Returns true when no loading object exists at all; otherwise it needs an empty
            // pending list and the Loaded state. && binds tighter than ||, so the null check
            // short-circuits before Static is dereferenced.
            return Static == null || Static.m_pendingSteps.Count == 0 && Static.LoadingSession.State == MySessionState.Loaded;
        }

        public void WaitForStep(IMyAsyncSessionLoadStep loadStep)
        {
            // Registering is allowed only while loading is still in progress, because an empty
            // pending list together with the Loaded state means loading has finished.
            if (m_pendingSteps.Count == 0 && LoadingSession.State == MySessionState.Loaded)
                throw new InvalidOperationException("Session is already loaded.");

            m_pendingSteps.Add(loadStep);
            // Progress steps are added but not subscribed, so completing them neither removes them
            // nor raises OnLoaded. While any remain, the pending count stays above zero until
            // ClearProgressSteps runs.
            if (!(loadStep is MyLoadingProgressStep))
            {
                loadStep.ProgressEvent += LoadStepOnOnProgress;
            }
        }

        /// <summary>
        /// Runs on every report from a subscribed step, and only a completed step is dropped. The
        /// loaded check runs on each report whether or not the step completed.
        /// </summary>
        private void LoadStepOnOnProgress(IMyAsyncSessionLoadStep step)
        {
            if (step.Complete)
            {
                m_pendingSteps.Remove(step);
            }

            if (m_pendingSteps.Count == 0 && LoadingSession.State == MySessionState.Loaded)
            {
                RaiseOnLoaded();
            }
        }

        public event Action<MySession> OnLoaded;
        protected virtual void RaiseOnLoaded()
        {
            OnLoaded?.Invoke(LoadingSession);
            // A forced full-generation collection runs right after the subscribers, reclaiming
            // garbage produced while loading.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }

        public MyLoadingProgressStep GetProgressStep(MyLoadingProgressStep.LoadingSteps step)
        {
            // Returns the first pending progress step of the given kind, or null when none is
            // pending.
            foreach (var loadStep in PendingSteps)
            {
                MyLoadingProgressStep progressStep = loadStep as MyLoadingProgressStep;
                if (progressStep != null && progressStep.Step == step)
                    return progressStep;
            }
            return null;
        }

        public int GetNumberOfProgressSteps()
        {
            int result = 0;
            foreach (var loadStep in PendingSteps)
            {
                if (loadStep is MyLoadingProgressStep)
                    result++;
            }
            return result;
        }

        public static event Action<MyLoadingProgressStep> OnLoadingProgressStepActivated;

        public static void ActivateLoadingProgressStep(MyLoadingProgressStep step)
        {
            if (OnLoadingProgressStepActivated != null)
                OnLoadingProgressStepActivated(step);
        }

        public static event Action<MyLoadingProgressStep> OnLoadingProgressStepDeactivated;

        public static void DeactivateLoadingProgressStep(MyLoadingProgressStep step)
        {
            if (OnLoadingProgressStepDeactivated != null)
                OnLoadingProgressStepDeactivated(step);
        }

        public void ClearProgressSteps()
        {
            // Walks backwards so that RemoveAt does not shift entries that have not been visited
            // yet.
            for (int i = m_pendingSteps.Count - 1; i >= 0; i--)
            {
                if (m_pendingSteps[i] is MyLoadingProgressStep)
                    m_pendingSteps.RemoveAt(i);
            }
        }

        public static void WriteToLog()
        {
            if (Static == null)
                return;

            MyLog.Default.WriteLine("MySessionLoading status:");
            MyLog.Default.IncreaseIndent();
            // Prints from the newest pending step down to index 0.
            for (int i = Static.m_pendingSteps.Count - 1; i >= 0; i--)
            {
                MyLog.Default.WriteLine(String.Format("{0}: {1}", i, Static.m_pendingSteps[i].ToString()));
            }
            MyLog.Default.DecreaseIndent();
        }
    }

    public class MyLoadingProgressStep : IMyAsyncSessionLoadStep
    {
        DateTime m_startTime;
        DateTime m_completionTime;

        public enum LoadingSteps
        {
            Initialize,
            LoadingData,
            LoadingDefinitions,
            LoadingSessionComponents,
            LoadingModels,
            LoadingPlanet,
            LoadingEntities,
            LoadingCharacterData,
            LoadingFinalDetails,
            StartingComponents,
            Finished,
        }

        public LoadingSteps Step { get; private set; }
        public string Text { get; private set; }
        public string ProgressText { get; private set; }
        public bool Complete { get; private set; }

        public float Progress { get; private set; }
        public int Current { get; private set; }

        public event Action<IMyAsyncSessionLoadStep> ProgressEvent;

        public event Action<IMyAsyncSessionLoadStep> OnActivate;

        public TimeSpan ElapsedTime
        {
            // While the step is running, the time is measured against now; after completion it
            // stays fixed at the completion timestamp.
            get
            {
                if (Complete)
                    return (m_completionTime - m_startTime);
                else
                    return (DateTime.Now - m_startTime);
            }
        }

        public int Total { get; private set; }

        public MyLoadingProgressStep(LoadingSteps step, string text, string progressText = "")
        {
            Step = step;
            Text = MyTexts.GetString(MyStringId.GetOrCompute(text));
            ProgressText = MyTexts.GetString(MyStringId.GetOrCompute(progressText));

            Current = 0;
            // Total starts at 1, so a step that is never started still completes on Update(1) or
            // FinishStep.
            Total = 1;
            Progress = 0.0f;
            Complete = false;
        }

        public void Start(int total)
        {
            Current = 0;
            Total = total;
            Progress = 0.0f;
            Complete = false;

            // The start time is recorded before the static activation event, and that event is
            // raised before the instance's OnActivate.
            m_startTime = DateTime.Now;
            MySessionLoading.ActivateLoadingProgressStep(this);
            if (OnActivate != null)
                OnActivate(this);
        }

        public void Update(int current)
        {
            // Values not above Current are ignored, so progress never moves backwards and repeated
            // values raise no event. For example, with Total 4, Update(3) gives Progress 0.75;
            // Update(5) first sets 1.25, then the completion branch clamps it to 1 and marks
            // Complete.
            if (current > Current)
            {
                Current = current;
                // The guard skips the division when Total is 0, and any positive current then
                // completes the step directly.
                if (Total != 0)
                    Progress = (float)Current / (float)Total;

                if (current >= Total)
                {
                    Progress = 1.0f;
                    Complete = true;
                    m_completionTime = DateTime.Now;
                }
                // The event is raised after completion is recorded, so MySessionLoading already
                // sees Complete as true and removes the step.
                if (ProgressEvent != null)
                    ProgressEvent(this);
            }
        }

        public void FinishStep()
        {
            // Completes the step only while Current is still below Total; the deactivation event
            // is raised afterwards in every case.
            Update(Total);
            MySessionLoading.DeactivateLoadingProgressStep(this);
        }
    }
}
