/*
 * A debug window that lists every fleet mission in a scrolling table with columns for mission
 * name, owner empire, target empires, targets and assigned fleets. BuildContext stores weak
 * references to the fleet mission repository and the game entity repository. Each frame,
 * RenderWindowBody walks the mission repository and looks up every GUID in the entity repository,
 * printing the entity's ToString. A GUID that does not resolve, or an empty GUID list, gives a
 * blank cell in translucent grey, so every row keeps its columns.
 */
using System;
using System.Text;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class DebugUIWindow_FleetMissions : DebugUIWindow_Draggable
{
    private Cyrotor.WeakReference<IFleetMissionRepositoryService> fleetMissionRepositoryService;

    private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepositoryService;

    /// <summary>
    /// Kept between frames because the immediate-mode GUI rebuilds the view every frame and needs
    /// the previous offset.
    /// </summary>
    private Vector2 scrollPosition = Vector2.zero;

    public override bool BuildContext()
    {
        if (!base.BuildContext())
        {
            return false;
        }

        this.fleetMissionRepositoryService = Services.GetServiceWeakRef<IFleetMissionRepositoryService>();
        this.gameEntityRepositoryService = Services.GetServiceWeakRef<IGameEntityRepositoryService>();
        // A missing reference fails the context; whether each referenced service is still alive is
        // checked again each time it is used while rendering.
        if (this.fleetMissionRepositoryService == null || this.gameEntityRepositoryService == null)
        {
            return false;
        }

        return true;
    }

    protected override void Awake()
    {
        base.Awake();
        this.size = new Vector2(700f, 600f);
    }

    protected override System.Collections.IEnumerator Start()
    {
        return base.Start();
    }

    protected override void RenderWindowBody()
    {
        GUI.skin = DebugUIController.ContentSkin;
        Color color = GUI.color;
        // Tint for the blank placeholder cells drawn when nothing can be resolved.
        Color unresolvedColor = new Color(0.7f, 0.7f, 0.7f, 0.5f);
        GUILayout.BeginHorizontal("Box", new GUILayoutOption[0]);
        GUILayout.Label("Mission name", new GUILayoutOption[]
        {
            GUILayout.Width(150f)
        });
        GUILayout.Label("Owner Empire", new GUILayoutOption[]
        {
            GUILayout.Width(100f)
        });
        GUILayout.Label("Target Empire", new GUILayoutOption[]
        {
            GUILayout.Width(100f)
        });
        GUILayout.Label("Target", new GUILayoutOption[]
        {
            GUILayout.Width(120f)
        });
        GUILayout.Label("Fleets", new GUILayoutOption[]
        {
            GUILayout.Width(200f)
        });
        GUILayout.EndHorizontal();
        this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition, new GUILayoutOption[0]);
        // If the mission repository has been collected the table body is empty, but the scroll
        // view is still opened and closed.
        if (this.fleetMissionRepositoryService.IsAlive)
        {
            foreach (FleetMission fleetMission in this.fleetMissionRepositoryService.Target)
            {
                GUILayout.BeginHorizontal(new GUILayoutOption[]
                {
                    GUILayout.Width(820f)
                });
                // Each row starts in the normal colour, since the previous row may have ended on
                // the grey placeholder tint.
                GUI.color = color;
                GUILayout.Label(fleetMission.Definition.Name, new GUILayoutOption[]
                {
                    GUILayout.Width(190f)
                });
                IGameEntity gameEntity;
                if (this.gameEntityRepositoryService.IsAlive && this.gameEntityRepositoryService.Target.TryGetValue(fleetMission.OwnerEmpireGUID, out gameEntity))
                {
                    GUI.color = color;
                    GUILayout.Label(gameEntity.ToString(), new GUILayoutOption[]
                    {
                        GUILayout.Width(100f)
                    });
                }
                else
                {
                    GUI.color = unresolvedColor;
                    GUILayout.Label(string.Empty, new GUILayoutOption[]
                    {
                        GUILayout.Width(100f)
                    });
                }

                // The names of all resolved target empires are joined without a separator: two
                // empires printing "A" and "B" give "AB".
                if (this.gameEntityRepositoryService.IsAlive && fleetMission.TargetEmpireGUIDs != null && fleetMission.TargetEmpireGUIDs.Length > 0)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    // GUIDs that do not resolve are skipped. If none resolve, the cell is empty
                    // but drawn in the normal colour, not grey.
                    for (int i = 0; i < fleetMission.TargetEmpireGUIDs.Length; i++)
                    {
                        if (this.gameEntityRepositoryService.Target.TryGetValue(fleetMission.TargetEmpireGUIDs[i], out gameEntity))
                        {
                            stringBuilder.Append(gameEntity.ToString());
                        }
                    }

                    GUI.color = color;
                    GUILayout.Label(stringBuilder.ToString(), new GUILayoutOption[]
                    {
                        GUILayout.Width(100f)
                    });
                }
                else
                {
                    GUI.color = unresolvedColor;
                    GUILayout.Label(string.Empty, new GUILayoutOption[]
                    {
                        GUILayout.Width(100f)
                    });
                }

                // Targets follow the same rules as the target empires: names are concatenated and
                // GUIDs that do not resolve are skipped.
                if (this.gameEntityRepositoryService.IsAlive && fleetMission.TargetGUIDs != null && fleetMission.TargetGUIDs.Length > 0)
                {
                    StringBuilder targetsStringBuilder = new StringBuilder();
                    for (int j = 0; j < fleetMission.TargetGUIDs.Length; j++)
                    {
                        if (this.gameEntityRepositoryService.Target.TryGetValue(fleetMission.TargetGUIDs[j], out gameEntity))
                        {
                            targetsStringBuilder.Append(gameEntity.ToString());
                        }
                    }

                    GUI.color = color;
                    GUILayout.Label(targetsStringBuilder.ToString(), new GUILayoutOption[]
                    {
                        GUILayout.Width(100f)
                    });
                }
                else
                {
                    GUI.color = unresolvedColor;
                    GUILayout.Label(string.Empty, new GUILayoutOption[]
                    {
                        GUILayout.Width(100f)
                    });
                }

                GUILayout.BeginVertical(new GUILayoutOption[0]);
                GUILayout.BeginHorizontal(new GUILayoutOption[]
                {
                    GUILayout.Width(280f)
                });
                // Each assigned fleet gets its own 280-wide label in one horizontal group, so a
                // mission with three fleets spans three slots. A fleet that does not resolve still
                // takes a blank slot.
                for (int k = 0; k < fleetMission.AssignedFleets.Count; k++)
                {
                    GameEntityGUID gameEntityGUID = fleetMission.AssignedFleets[k];
                    if (this.gameEntityRepositoryService.IsAlive && this.gameEntityRepositoryService.Target.TryGetValue(gameEntityGUID, out gameEntity))
                    {
                        GUI.color = color;
                        GUILayout.Label(gameEntity.ToString(), new GUILayoutOption[]
                        {
                            GUILayout.Width(280f)
                        });
                    }
                    else
                    {
                        GUI.color = unresolvedColor;
                        GUILayout.Label(string.Empty, new GUILayoutOption[]
                        {
                            GUILayout.Width(280f)
                        });
                    }
                }
                GUILayout.EndHorizontal();
                GUILayout.EndVertical();
                GUILayout.EndHorizontal();
            }
        }

        // Closed outside the liveness check so that it always pairs with BeginScrollView above.
        GUILayout.EndScrollView();
        GUI.skin = null;
    }
}
