/// <summary>
/// Maps a purchase of the Facebook server protocol to the GameState key that holds it.
/// </summary>
public class PurchaseSaveInfo
{
	public GameState.SaveKey saveKey;
	public SaveKeyDataType dataType;
	
	public PurchaseSaveInfo(GameState.SaveKey saveKey, SaveKeyDataType dataType)
	{
		this.saveKey = saveKey;
		this.dataType = dataType;
	}
}
