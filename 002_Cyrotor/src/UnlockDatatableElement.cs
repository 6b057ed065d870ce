/*
 * After deserialization, the element registers itself in the UnlockDatatableElement database. A
 * new name is added, while an existing name is passed to Touch instead of being added again. When
 * no database exists, it logs a warning and stops.
 */
using Cyrotor.Unity.Framework;

public class UnlockDatatableElement : DatatableElement
{
    public UnlockDatatableElement()
    {
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();
        var database = Databases.GetDatabase<UnlockDatatableElement>(true);
        if (database == null)
        {
            Data.LogWarning("No UnlockDatatableElement database");
            return;
        }
        if (!database.ContainsKey(Name))
        {
            database.Add(this);
            return;
        }
        database.Touch(this);
    }
}
