/*
 * Mirrors Unity global shader state in static shadow storage so it can be read back and reset.
 * Every setter writes to Shader first, then records the value by property ID; the getters read
 * only those records. Keywords come in two kinds: a stack whose top entry is the one enabled, and
 * an unordered list of extra keywords. All state is static and shared by every instance. When an
 * instance is destroyed, RestoreState writes neutral values for each recorded ID, disables the
 * tracked keywords and clears the records.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cyrotor.Unity.Graphics
{
	public class HxGlobalShaderState : HxFxBehaviour
	{
		/// <summary>
		/// Each collection starts as null and is created on first write. Readers and RestoreState
		/// therefore test for null before use, and a never-written collection acts as empty.
		/// </summary>
		private struct GlobalShaderStateContent
		{
			public HxGlobalShaderState Instance;

			public List<string> GlobalShaderKeywordStack;

			public List<string> OtherGlobalShaderKeywordList;

			public Dictionary<int, float> GlobalFloatValue;

			public Dictionary<int, Vector4> GlobalVectorValue;

			public Dictionary<int, Texture> GlobalTextureValue;

			public Dictionary<int, Color> GlobalColorValue;

			public Dictionary<int, int> GlobalIntValue;

			public Dictionary<int, ComputeBuffer> GlobalBufferValue;
		}

		private static readonly string DefaultRendererShaderKeyword = string.Empty;

		/// <summary>
		/// Being static, this one value holds the state for all instances. Instance keeps the first
		/// instance built while it was null.
		/// </summary>
		private static GlobalShaderStateContent content = default(GlobalShaderStateContent);

		public string[] DebugShaderKeywords = new string[1]
		{
			"none"
		};

		public HxGlobalShaderState()
		{
			if (content.Instance == null)
			{
				content.Instance = this;
			}
			loaded = true;
		}

		public static int PropertyToId(string name)
		{
			return Shader.PropertyToID(name);
		}

		/// <summary>
		/// This always returns an empty string.
		/// </summary>
		public static string IdToProperty(int nameID)
		{
			return string.Empty;
		}

		/// <summary>
		/// Add never stores a keyword twice, so removing the first match empties it from the list.
		/// Shader.DisableKeyword runs even when the keyword was never added.
		/// </summary>
		public static void RemoveOtherShaderKeyword(string shaderKeyword)
		{
			if (content.OtherGlobalShaderKeywordList == null)
			{
				content.OtherGlobalShaderKeywordList = new List<string>();
			}
			for (int i = 0; i < content.OtherGlobalShaderKeywordList.Count; i++)
			{
				if (content.OtherGlobalShaderKeywordList[i] == shaderKeyword)
				{
					content.OtherGlobalShaderKeywordList.RemoveAt(i);
					break;
				}
			}
			Shader.DisableKeyword(shaderKeyword);
		}

		/// <summary>
		/// The keyword is recorded once, but it is enabled again on every call.
		/// </summary>
		public static void AddOtherShaderKeyword(string shaderKeyword)
		{
			if (content.OtherGlobalShaderKeywordList == null)
			{
				content.OtherGlobalShaderKeywordList = new List<string>();
			}
			if (!content.OtherGlobalShaderKeywordList.Contains(shaderKeyword))
			{
				content.OtherGlobalShaderKeywordList.Add(shaderKeyword);
			}
			EnableKeywordIfNotNull(shaderKeyword);
		}

		/// <summary>
		/// Enables the keyword on top of the stack again without changing the stack. Start calls
		/// this.
		/// </summary>
		public static void RefreshGlobalShaderKeyword()
		{
			EnableKeywordIfNotNull(CurrentShaderKeyword());
		}

		/// <summary>
		/// The stack's top is the list's last entry, and duplicates are allowed. Example: with
		/// stack [A], pushing B gives [A, B], disables A and enables B. Pushing A onto [A] gives
		/// [A, A] and only enables A again. Empty keywords are ignored.
		/// </summary>
		public static void PushGlobalShaderKeyword(string shaderKeyword)
		{
			if (!(shaderKeyword == string.Empty))
			{
				if (content.GlobalShaderKeywordStack == null)
				{
					content.GlobalShaderKeywordStack = new List<string>();
				}
				string text = CurrentShaderKeyword();
				content.GlobalShaderKeywordStack.Add(shaderKeyword);
				if (text != shaderKeyword)
				{
					Diagnostics.Log("Changing (push) global shader keyword from {0} to {1}", text, shaderKeyword);
					DisableKeywordIfNotNull(text);
					EnableKeywordIfNotNull(shaderKeyword);
				}
				else
				{
					EnableKeywordIfNotNull(shaderKeyword);
				}
			}
		}

		public static void PopGlobalShaderKeyword(string shaderKeyword)
		{
			if (!(shaderKeyword == string.Empty))
			{
				if (content.GlobalShaderKeywordStack == null)
				{
					content.GlobalShaderKeywordStack = new List<string>();
				}
				string previousKeyword = CurrentShaderKeyword();
				int keywordIndex = -1;
				// The loop runs over the whole list, so keywordIndex ends at the last match, which
				// is not always the top. Example: popping B from [A, B, A] gives [A, A]. The
				// current keyword is still A, so only A is enabled again.
				for (int i = 0; i < content.GlobalShaderKeywordStack.Count; i++)
				{
					if (content.GlobalShaderKeywordStack[i] == shaderKeyword)
					{
						keywordIndex = i;
					}
				}
				// A keyword that is not in the stack leaves it unchanged, and the current keyword
				// is just enabled again.
				if (keywordIndex >= 0)
				{
					content.GlobalShaderKeywordStack.RemoveAt(keywordIndex);
				}
				string newKeyword = CurrentShaderKeyword();
				if (previousKeyword != newKeyword)
				{
					// The logged target is the popped keyword, not the newly active newKeyword.
					Diagnostics.Log("Changing (pop) global shader keyword from {0} to {1}", previousKeyword, shaderKeyword);
					DisableKeywordIfNotNull(previousKeyword);
					EnableKeywordIfNotNull(newKeyword);
				}
				else
				{
					EnableKeywordIfNotNull(newKeyword);
				}
			}
		}

		public static void SetGlobalFloat(string materialPropertyName, float value)
		{
			SetGlobalFloat(PropertyToId(materialPropertyName), value);
		}

		public static void SetGlobalVector(string materialPropertyName, Vector4 value)
		{
			SetGlobalVector(PropertyToId(materialPropertyName), value);
		}

		public static void SetGlobalTexture(string materialPropertyName, Texture value)
		{
			SetGlobalTexture(PropertyToId(materialPropertyName), value);
		}

		public static void ResetGlobalTexture(string materialPropertyName)
		{
			ResetGlobalTexture(PropertyToId(materialPropertyName));
		}

		public static void SetGlobalColor(string materialPropertyName, Color value)
		{
			SetGlobalColor(PropertyToId(materialPropertyName), value);
		}

		public static void SetGlobalInt(string materialPropertyName, int value)
		{
			SetGlobalInt(PropertyToId(materialPropertyName), value);
		}

		/// <summary>
		/// Shader receives the name, while the record is kept under its ID. A null value removes
		/// the record, so RestoreState will not touch that buffer.
		/// </summary>
		public static void SetGlobalBuffer(string materialPropertyName, ComputeBuffer value)
		{
			int propertyId = PropertyToId(materialPropertyName);
			Shader.SetGlobalBuffer(materialPropertyName, value);
			if (content.GlobalBufferValue == null)
			{
				content.GlobalBufferValue = new Dictionary<int, ComputeBuffer>();
			}
			if (value == null)
			{
				content.GlobalBufferValue.Remove(propertyId);
			}
			else
			{
				content.GlobalBufferValue[propertyId] = value;
			}
		}

		public static void ResetGlobalBuffer(string materialPropertyName)
		{
			int propertyId = PropertyToId(materialPropertyName);
			Shader.SetGlobalBuffer(materialPropertyName, null);
			if (content.GlobalBufferValue != null)
			{
				content.GlobalBufferValue.Remove(propertyId);
			}
		}

		public static void SetGlobalFloat(int nameID, float value)
		{
			Shader.SetGlobalFloat(nameID, value);
			if (content.GlobalFloatValue == null)
			{
				content.GlobalFloatValue = new Dictionary<int, float>();
			}
			// The float is recorded after it is sent to Shader. GetGlobalFloat can then return it,
			// and RestoreState can reset it to 0.
			content.GlobalFloatValue[nameID] = value;
		}

		public static void SetGlobalVector(int nameID, Vector4 value)
		{
			Shader.SetGlobalVector(nameID, value);
			if (content.GlobalVectorValue == null)
			{
				content.GlobalVectorValue = new Dictionary<int, Vector4>();
			}
			content.GlobalVectorValue[nameID] = value;
		}

		public static void SetGlobalTexture(int nameID, Texture value)
		{
			Shader.SetGlobalTexture(nameID, value);
			if (content.GlobalTextureValue == null)
			{
				content.GlobalTextureValue = new Dictionary<int, Texture>();
			}
			content.GlobalTextureValue[nameID] = value;
		}

		/// <summary>
		/// Resetting binds Unity's built-in white texture instead of null and forgets the ID, so
		/// RestoreState skips it later.
		/// </summary>
		public static void ResetGlobalTexture(int nameID)
		{
			Shader.SetGlobalTexture(nameID, Texture2D.whiteTexture);
			if (content.GlobalTextureValue != null)
			{
				content.GlobalTextureValue.Remove(nameID);
			}
		}

		public static void ResetGlobalBuffer(int nameID)
		{
			Shader.SetGlobalBuffer(nameID, null);
			if (content.GlobalBufferValue != null)
			{
				content.GlobalBufferValue.Remove(nameID);
			}
		}

		public static void SetGlobalColor(int nameID, Color value)
		{
			Shader.SetGlobalColor(nameID, value);
			if (content.GlobalColorValue == null)
			{
				content.GlobalColorValue = new Dictionary<int, Color>();
			}
			content.GlobalColorValue[nameID] = value;
		}

		public static void SetGlobalInt(int nameID, int value)
		{
			Shader.SetGlobalInt(nameID, value);
			if (content.GlobalIntValue == null)
			{
				content.GlobalIntValue = new Dictionary<int, int>();
			}
			content.GlobalIntValue[nameID] = value;
		}

		public static void SetGlobalBuffer(int nameID, ComputeBuffer value)
		{
			Shader.SetGlobalBuffer(nameID, value);
			if (content.GlobalBufferValue == null)
			{
				content.GlobalBufferValue = new Dictionary<int, ComputeBuffer>();
			}
			if (value == null)
			{
				content.GlobalBufferValue.Remove(nameID);
			}
			else
			{
				content.GlobalBufferValue[nameID] = value;
			}
		}

		/// <summary>
		/// The getters never query Shader. An ID with no record gives 0, the same as a dictionary
		/// that was never created.
		/// </summary>
		public static float GetGlobalFloat(int nameID, bool allowNotExistingValue = false)
		{
			if (content.GlobalFloatValue != null)
			{
				float value = 0f;
				content.GlobalFloatValue.TryGetValue(nameID, out value);
				return value;
			}
			return 0f;
		}

		public static int GetGlobalInt(int nameID, bool allowNotExistingValue = false)
		{
			if (content.GlobalIntValue != null)
			{
				int value = 0;
				content.GlobalIntValue.TryGetValue(nameID, out value);
				return value;
			}
			return 0;
		}

		public static Vector4 GetGlobalVector(int nameID, bool allowNotExistingValue = false)
		{
			if (content.GlobalVectorValue != null)
			{
				Vector4 value = Vector4.zero;
				content.GlobalVectorValue.TryGetValue(nameID, out value);
				return value;
			}
			return Vector4.zero;
		}

		/// <summary>
		/// On a miss, TryGetValue overwrites value with default(Color), whose four components are
		/// all zero. So Color.black, with alpha 1, comes back only when no color has ever been set.
		/// </summary>
		public static Color GetGlobalColor(int nameID, bool allowNotExistingValue = false)
		{
			if (content.GlobalColorValue != null)
			{
				Color value = Color.black;
				content.GlobalColorValue.TryGetValue(nameID, out value);
				return value;
			}
			return Color.black;
		}

		public static Texture GetGlobalTexture(int nameID, bool allowNotExistingValue = false)
		{
			if (content.GlobalTextureValue != null)
			{
				Texture value = null;
				content.GlobalTextureValue.TryGetValue(nameID, out value);
				return value;
			}
			return null;
		}

		public void Start()
		{
			RefreshGlobalShaderKeyword();
		}

		/// <summary>
		/// Neutral values are written before Instance is cleared. Which instance is destroyed does
		/// not matter: the shared records are reset in all cases.
		/// </summary>
		protected void OnDestroy()
		{
			RestoreState();
			content.Instance = null;
		}

		/// <summary>
		/// Both helpers skip null and empty keywords, so the default keyword never reaches Shader.
		/// </summary>
		private static void EnableKeywordIfNotNull(string keyword)
		{
			if (keyword != null && keyword != string.Empty)
			{
				Shader.EnableKeyword(keyword);
			}
		}

		private static void DisableKeywordIfNotNull(string keyword)
		{
			if (keyword != null && keyword != string.Empty)
			{
				Shader.DisableKeyword(keyword);
			}
		}

		/// <summary>
		/// Returns the stack's last entry. With no stack or an empty one, it returns
		/// DefaultRendererShaderKeyword.
		/// </summary>
		private static string CurrentShaderKeyword()
		{
			if (content.GlobalShaderKeywordStack != null && content.GlobalShaderKeywordStack.Count > 0)
			{
				return content.GlobalShaderKeywordStack[content.GlobalShaderKeywordStack.Count - 1];
			}
			return DefaultRendererShaderKeyword;
		}

		/// <summary>
		/// Floats and ints go to 0, vectors to zero, colors to black, textures to white and buffers
		/// to null. Each dictionary is then cleared.
		/// </summary>
		private static void RestoreState()
		{
			if (content.GlobalFloatValue != null)
			{
				foreach (KeyValuePair<int, float> globalFloatValue in content.GlobalFloatValue)
				{
					Shader.SetGlobalFloat(globalFloatValue.Key, 0f);
				}
				content.GlobalFloatValue.Clear();
			}
			if (content.GlobalIntValue != null)
			{
				foreach (KeyValuePair<int, int> globalIntValue in content.GlobalIntValue)
				{
					Shader.SetGlobalInt(globalIntValue.Key, 0);
				}
				content.GlobalIntValue.Clear();
			}
			if (content.GlobalVectorValue != null)
			{
				foreach (KeyValuePair<int, Vector4> globalVectorValue in content.GlobalVectorValue)
				{
					Shader.SetGlobalVector(globalVectorValue.Key, Vector4.zero);
				}
				content.GlobalVectorValue.Clear();
			}
			if (content.GlobalColorValue != null)
			{
				foreach (KeyValuePair<int, Color> globalColorValue in content.GlobalColorValue)
				{
					Shader.SetGlobalColor(globalColorValue.Key, Color.black);
				}
				content.GlobalColorValue.Clear();
			}
			if (content.GlobalTextureValue != null)
			{
				foreach (KeyValuePair<int, Texture> globalTextureValue in content.GlobalTextureValue)
				{
					Shader.SetGlobalTexture(globalTextureValue.Key, Texture2D.whiteTexture);
				}
				content.GlobalTextureValue.Clear();
			}
			if (content.GlobalBufferValue != null)
			{
				foreach (KeyValuePair<int, ComputeBuffer> globalBufferValue in content.GlobalBufferValue)
				{
					Shader.SetGlobalBuffer(globalBufferValue.Key, null);
				}
				content.GlobalBufferValue.Clear();
			}
			// The keyword stack itself is not emptied: only its top keyword is disabled. A later
			// push or refresh still sees the old entries.
			if (content.GlobalShaderKeywordStack != null)
			{
				string text = CurrentShaderKeyword();
				if (text != DefaultRendererShaderKeyword)
				{
					DisableKeywordIfNotNull(text);
					EnableKeywordIfNotNull(DefaultRendererShaderKeyword);
				}
			}
			if (content.OtherGlobalShaderKeywordList != null)
			{
				for (int i = 0; i < content.OtherGlobalShaderKeywordList.Count; i++)
				{
					DisableKeywordIfNotNull(content.OtherGlobalShaderKeywordList[i]);
				}
				content.OtherGlobalShaderKeywordList.Clear();
			}
		}
	}
}
