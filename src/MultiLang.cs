using System;

/// <summary>
/// A text given in several languages, read as the current language's string. The game has no
/// language setting, so Current stays at 0, the first text.
/// </summary>
[Serializable]
public class MultiLang
{
	public static int Current = 0;

	/// <summary>
	/// One text per language, by language index.
	/// </summary>
	public string[] Texts;

	public static implicit operator string(MultiLang multiLang)
	{
		if (multiLang == null || multiLang.Texts == null || multiLang.Texts.Length == 0)
			return string.Empty;

		var i = Current < multiLang.Texts.Length ? Current : 0;
		return multiLang.Texts[i] ?? multiLang.Texts[0];
	}
}
