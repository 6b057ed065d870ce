/*
 * The two TryResolve overloads differ only in their out type: a mapping name string or an
 * InterpreterContext.
 */
using Cyrotor.Unity.Framework;

public interface IGalaxyEntityMappingOverride
{
    bool TryResolve(out string mappingName);

    bool TryResolve(out InterpreterContext context);
}
