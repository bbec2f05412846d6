/*
 * Carries whether an external process finished successfully and its captured output, both set once
 * by the constructor, with output defaulting to empty.
 */
namespace IxreVex.Client.Common.Helpers
{
    public class ProcessResult
    {
        public ProcessResult(bool processFinishedSuccessfully, string processOutput = "")
        {
            ProcessOutput = processOutput;
            ProcessFinishedSuccessfully = processFinishedSuccessfully;
        }

        public string ProcessOutput { get; private set; }

        public bool ProcessFinishedSuccessfully { get; private set; }
    }
}
