/*
 * Outcome codes for a test run, covering failure, crash, success and the kinds of mismatch.
 */
namespace TestingTool
{
    public enum TestResult
    {
        TEST_FAILED,
        TEST_CRASHED,
        TEST_SUCCESSFUL,
        ASSERTION_DETECTED,
        SAVES_DIFFER,
        PERFORMANCE_STATS_DIFFER,
        IMAGES_DIFFER,
        FIRST_TEST,
        RESULT_REPLACED
    }
}
