/*
 * Holds one test run's outcome, name, timing, program exit code and game log.
 */
using System;

namespace TestingTool
{
    public class TestResultInfo
    {
        public TestResult TestResult;
        public string TestName;
        public DateTime Started, Finished;

        public int ProgramExitCode;
        public string GameLog;
    }
}
