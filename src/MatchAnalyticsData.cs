/*
 * The match state sent to clients for the end-of-match analytics event, field by field in this
 * order.
 */
public struct MatchAnalyticsData
{
	public string MatchId;
	public int MatchTimeRemaining;
	public int NMLLeftSectionOwnerTeam;
	public int NMLRightSectionOwnerTeam;
	public string Team_0_Id;
	public string Team_1_Id;
	public int Team_0_Medals;
	public int Team_1_Medals;
	public int Team_0_HQHealth;
	public int Team_1_HQHealth;
}
