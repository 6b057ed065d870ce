/*
 * Static log, warning, error and assert entry points for the generator; every body is empty, so
 * calls neither print nor stop.
 */
using UnityEngine;

namespace Generator
{
    //====================
    // Debug trace class
    //====================
    public class DebugTrace : MonoBehaviour
	{
		public static void Log(string text)
		{
		}
		public static void LogWarning(string text)
		{
		}
		public static void LogError(string text)
		{
		}
		public static void Assert(bool condition)
		{
		}
		public static void Assert(bool condition, string message)
		{
		}
	}

}
