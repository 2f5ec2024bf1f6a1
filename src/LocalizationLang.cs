/// <summary>
/// Languages a string table can be loaded for, named here.
/// </summary>
public enum LocalizationLang {
	English,
	Russian
}
