// Stand-in for the RC4 helper of the Facebook server protocol: the RC4 stream cipher over the
// characters of a string (each taken as one byte), and the hex encoding the page and server use.
using System.Text;

public class RC4
{
	readonly string key;
	readonly string data;

	public RC4(string pwd, string data)
	{
		key = pwd;
		this.data = data;
	}

	/// <summary>Encrypts or decrypts: RC4 is its own inverse.</summary>
	public string EnDeCrypt()
	{
		int[] s = new int[256];
		for (int i = 0; i < 256; i++)
			s[i] = i;
		for (int i = 0, j = 0; i < 256; i++)
		{
			j = (j + s[i] + (key[i % key.Length] & 0xFF)) & 0xFF;
			int swap = s[i];
			s[i] = s[j];
			s[j] = swap;
		}
		StringBuilder result = new StringBuilder(data.Length);
		for (int n = 0, i = 0, j = 0; n < data.Length; n++)
		{
			i = (i + 1) & 0xFF;
			j = (j + s[i]) & 0xFF;
			int swap = s[i];
			s[i] = s[j];
			s[j] = swap;
			int k = s[(s[i] + s[j]) & 0xFF];
			result.Append((char)((data[n] & 0xFF) ^ k));
		}
		return result.ToString();
	}

	public static string HexStrToStr(string hexStr)
	{
		StringBuilder result = new StringBuilder(hexStr.Length / 2);
		for (int i = 0; i + 1 < hexStr.Length; i += 2)
			result.Append((char)System.Convert.ToInt32(hexStr.Substring(i, 2), 16));
		return result.ToString();
	}

	public static string StrToHexStr(string str)
	{
		StringBuilder result = new StringBuilder(str.Length * 2);
		foreach (char c in str)
			result.Append(((int)c & 0xFF).ToString("x2"));
		return result.ToString();
	}
}
