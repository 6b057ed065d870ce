/// <summary>
/// Kinds of constraint on a setting definition; Conditional is zero.
/// </summary>
public enum SettingDefinitionConstraintType : int
{
	Conditional,
	Control,
	DownloadableContentConditional
}
