// Stand-in for ICCloudStorage.OmniStor.Responses.OmniStorAPIStatus (DORMETRO's cloud client library, not in the
// tree). The callers use two naming generations of the same codes: SUCCESS and APIStatusOK are both 0.
namespace ICCloudStorage.OmniStor.Responses
{
    public enum OmniStorAPIStatus
    {
        SUCCESS = 0,
        APIStatusOK = SUCCESS,
        INVALID_CREDENTIALS = 1,
        INVALID_PARAMETERS = 2,
        NotLoggedIn = 3,
        AuthenticationFailed = 4,
        AlreadyExists = 5,
        UploadCanceled = 6
    }
}
