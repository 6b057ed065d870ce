/*
 * Declares CommandLineArguments, a public class with no members.
 */
namespace Cyrotor.Unity.Framework
{
    public class CommandLineArguments
    {
    }
}
