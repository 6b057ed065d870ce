/// <summary>
/// Tagged value holding either a shader pass number or a keyword, with Type telling which one.
/// Setting Pass or Keyword switches the type and warns when it overwrites the other kind; the other
/// field is not cleared. Reading the wrong kind logs an error and returns -1 or an empty string. A
/// default instance has type None.
/// </summary>
public struct AgeMaterialContextData
{
public enum MaterialContextType { None, PassContext, KeywordContext, }

private MaterialContextType				type;

private int								pass;
private string							keyword;

public MaterialContextType				Type				{ get { return type; } }

public int								Pass				{ get { if (type != MaterialContextType.PassContext) { Age.LogError("Material Context is not a Pass Context."); return -1; } return pass; } set { if (type != MaterialContextType.None && type != MaterialContextType.PassContext) { Age.LogWarning("Material Context has already been assign with another MaterialContextType. This operation will override previous values"); } type = MaterialContextType.PassContext; pass = value; } }
public string							Keyword				{ get { if (type != MaterialContextType.KeywordContext) { Age.LogError("Material Context is not a Keyword Context."); return string.Empty; } return keyword; } set { if (type != MaterialContextType.None && type != MaterialContextType.KeywordContext) { Age.LogWarning("Material Context has already been assign with another MaterialContextType. This operation will override previous values"); } type = MaterialContextType.KeywordContext; keyword = value; } }
}
