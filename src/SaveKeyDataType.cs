/// <summary>
/// How a purchase's save key is stored: a count or an owned flag.
/// </summary>
public enum SaveKeyDataType
{
	Int,
	Bool
}
