/*
 * Logs every constructible in the repository service as a single message under a debug heading,
 * one line per entry: its runtime type in brackets, then its name.
 */
using System.Diagnostics;
using System.Text;

using UnityEngine;

using Cyrotor.Unity.Framework;


public static class _DebugConstructibles
{
    public static void ListConstructibles()
    {
        IConstructibleRepositoryService constructibleRepositoryService = Services.GetService<IConstructibleRepositoryService>();
        StringBuilder stringBuilder = new StringBuilder();
        foreach (IConstructible constructible in constructibleRepositoryService.GetValues())
        {
            stringBuilder.AppendFormat("[{0}] {1}\n", constructible.GetType(), constructible.Name);
        }
        Game.Log("[Debug] CONSTRUCTIBLES\n{0}", new object[]
		{
			stringBuilder.ToString()
		});
    }
}
