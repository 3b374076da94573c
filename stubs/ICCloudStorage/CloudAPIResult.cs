// Stand-in for ICCloudStorage (DORMETRO's cloud client library, not in the tree): the result every call hands back.
namespace ICCloudStorage
{
    public delegate void AuthorizationCallback(CloudAPIResult result);

    public class CloudAPIResult
    {
        public int Status { get; set; }
        public string Message { get; set; }

        public CloudAPIResult(OmniStor.Responses.OmniStorAPIStatus status, string message)
        {
            Status = (int)status;
            Message = message;
        }
    }
}
