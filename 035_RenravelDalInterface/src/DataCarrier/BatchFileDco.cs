/*
 * Pairs a file path with the kind of change made to it; both values stay settable after
 * construction.
 */
namespace Renravel.Dal.Interface.DataCarrier
{
    public class BatchFileDco
    {
        public string FilePath { get; set; }

        public BatchFileChangeType ChangeType { get; set; }

        public BatchFileDco(string filePath, BatchFileChangeType changeType)
        {
            FilePath = filePath;
            ChangeType = changeType;
        }
    }
}
