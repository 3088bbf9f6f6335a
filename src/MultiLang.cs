using System;

/// <summary>
/// A text given in several languages, read as the current language's string. The game has no
/// language setting, so that is the first text.
/// </summary>
[Serializable]
public class MultiLang
{
	/// <summary>
	/// One text per language, by language index.
	/// </summary>
	public string[] Texts;

	public static implicit operator string(MultiLang multiLang)
	{
		if (multiLang == null || multiLang.Texts == null || multiLang.Texts.Length == 0)
			return string.Empty;

		return multiLang.Texts[0];
	}
}
