/*
 * Debug helper for the render manager on the same object. When EnableHotkeys is on, Update reads
 * hotkeys to toggle the debug overlay, freeze rendering updates and cycle through the
 * AgeRenderTechnique components on this object. It also feeds a key-sequence Shortcut that toggles
 * the profiler flag. Start makes sure a debug technique exists and hooks the manager's post-render
 * callback, which draws that technique only while ShowDebug is set.
 */
using UnityEngine;

[RequireComponent(typeof(AgeRenderManager))]
[ExecuteInEditMode]
public class AgeHelper : AgeComponent
{
public static readonly KeyCode	Age4NextTechniqueKey			= KeyCode.F12;
public static readonly KeyCode	Age4PreviousTechniqueKey		= KeyCode.F10;
public static readonly KeyCode	Age4DebugKey					= KeyCode.F7;
public static readonly KeyCode	Age4FreezeKey					= KeyCode.Space;

/// <summary>
/// False when no AgeHelper exists in the scene.
/// </summary>
public static bool							IsProfilerVisible						{ get { return Instance == null ? false : Instance.showProfiler; } }

public AgeRenderManager						RenderManager							{ get { if (renderManager == null) { renderManager = GetComponent<AgeRenderManager>(); } return renderManager; } }

[HideInInspector]
public bool									ShowDebug								= false;

public bool									ShowDebugText							= false;
public bool									EnableHotkeys							= false;

public GUISkin								ProfilerSkin							= null;

static AgeHelper							instance								= null;

AgeRenderManager							renderManager							= null;
AgeDebugRenderTechnique						debugTechnique							= null;

/// <summary>
/// Mutable struct field; Check is called on the field itself, so its progress persists between
/// frames.
/// </summary>
Shortcut									profilerShortcut						= new Shortcut(0x656761, 0x3);
bool										showProfiler							= false;

/// <summary>
/// Found with FindObjectOfType on first use and cached.
/// </summary>
static AgeHelper							Instance												{ get { if (instance == null) { instance = FindObjectOfType<AgeHelper>(); } return instance; } }

public static void							SwitchProfiler()										{ if (Instance == null) { return; } if (Instance.showProfiler) { Instance.SwitchOffProfiler(); } else { Instance.SwitchOnProfiler(); } }

protected virtual void						Start()													{ debugTechnique = GetComponent<AgeDebugRenderTechnique>(); RenderManager.OnPostRender += new AgeRenderManager.RenderCallback(RenderManagerPostRender); if (debugTechnique == null) { debugTechnique = gameObject.AddComponent<AgeDebugRenderTechnique>(); } }
/// <summary>
/// Cycling wraps around. With three techniques and the current one at index 2, next gives (2+1)%3 =
/// 0, and previous from 0 gives (3+0-1)%3 = 2. Next wins if both keys go down in one frame. The
/// profiler shortcut is checked whether or not EnableHotkeys is on.
/// </summary>
protected virtual void						Update()												{ if (EnableHotkeys && Input.GetKeyDown(Age4DebugKey)) { ShowDebug = !ShowDebug; }  if (EnableHotkeys && Input.GetKeyDown(Age4FreezeKey)) { RenderManager.FreezeUpdate = !RenderManager.FreezeUpdate; } if (EnableHotkeys && Input.GetKeyDown(Age4NextTechniqueKey)) { AgeRenderTechnique[] techniques = GetComponents<AgeRenderTechnique>(); int index = System.Array.IndexOf(techniques, RenderManager.CurrentTechnique); if (index >= 0) { index = (index + 1) % techniques.Length; } RenderManager.CurrentTechnique = techniques[index]; } else if (EnableHotkeys && Input.GetKeyDown(Age4PreviousTechniqueKey)) { AgeRenderTechnique[] techniques = GetComponents<AgeRenderTechnique>(); int index = System.Array.IndexOf(techniques, RenderManager.CurrentTechnique); if (index >= 0) { index = (techniques.Length + index - 1) % techniques.Length; } RenderManager.CurrentTechnique = techniques[index]; }  if (profilerShortcut.Check()) { SwitchProfiler(); } }
protected virtual void						OnDestroy()												{ AgeProfiler.OnDestroy(); }
protected virtual void						OnRenderManagerInit(AgeRenderManager renderManager)	{ }
protected virtual void						OnRenderManagerReset(AgeRenderManager renderManager)	{ }
/// <summary>
/// Callbacks from any other render manager are ignored.
/// </summary>
protected virtual void						RenderManagerPostRender(AgeRenderManager renderManager, AgeCommandBuffer commandBuffer)	{ if (RenderManager != renderManager || debugTechnique == null || !ShowDebug) { return; } debugTechnique.Render(commandBuffer); }

void										SwitchOnProfiler()										{ showProfiler = true; }
void										SwitchOffProfiler()										{ showProfiler = false; }

public struct Shortcut
{
public static readonly KeyCode ActivationKey = KeyCode.AltGr;
public static readonly float Duration = 0.5f;
int code;
int size;
int state;
float timeRemaining;
public Shortcut(int code, int size) { this.code = code; this.size = size; state = 0; timeRemaining = 0; }
/// <summary>
/// While AltGr is held, the expected key is byte number state of code, lowest byte first. Each
/// correct press advances state and restarts the 0.5 s window, and the sequence resets once that
/// window runs out. For size 3, bytes 0, 1 and 2 must be pressed in turn, each within 0.5 s of the
/// previous one; the third press returns true and resets state. A wrong key does not reset
/// progress.
/// </summary>
public bool Check() { timeRemaining = System.Math.Max(0.0f, timeRemaining - Time.deltaTime); if (timeRemaining == 0.0f) { state = 0; } if (Input.GetKey(ActivationKey)) { KeyCode key = (KeyCode)((code >> (8*state)) & 0xFF); if (Input.GetKeyDown(key)) { state++; timeRemaining = Duration; if (state == size) { state = 0; return true; } } } return false; }
}

}
