using System.Diagnostics;
using System.Text;

using UnityEngine;

using Cyrotor.Unity.Framework;


public static class _DebugConstructibles
{
    /// <summary>
    /// Logs every constructible in the repository as "[type] name", one per line.
    /// </summary>
    public static void ListConstructibles()
    {
        IConstructibleRepositoryService service = Services.GetService<IConstructibleRepositoryService>();
        StringBuilder stringBuilder = new StringBuilder();
        foreach (IConstructible current in service.GetValues())
        {
            stringBuilder.AppendFormat("[{0}] {1}\n", current.GetType(), current.Name);
        }
        Game.Log("[Debug] CONSTRUCTIBLES\n{0}", new object[]
		{
			stringBuilder.ToString()
		});
    }
}
