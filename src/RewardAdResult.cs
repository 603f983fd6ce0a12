/// <summary>
/// A rewarded ad succeeds only when it was watched to the end.
/// </summary>
public class RewardAdResult
{
    public bool IsSuccess { get; private set; }

    public RewardAdResult(bool isSuccess) { IsSuccess = isSuccess; }

    public string GetAdResultMessage(int rewardAmount)
    {
        return IsSuccess ? string.Format("보상 {0}개를 받았습니다.", rewardAmount) : "광고를 끝까지 보지 않아 보상이 없습니다.";
    }
}
