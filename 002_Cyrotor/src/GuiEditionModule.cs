/*
 * Module wrapper for the ship edition screen. It carries the failure infos passed at construction,
 * which may be null, alongside its own tooltip class.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System.Collections.Generic;

public class GuiEditionModule : GuiModule, IFailureInfosProvider
{
    public List<FailureInfo> FailureInfos
    {
        get;
        private set;
    }

    public override string TooltipClass
    {
        get
        {
            return "ShipEditionModule";
        }
    }

    public GuiEditionModule(Module module, bool isDummy = false, List<FailureInfo> failureInfos = null) : base(module, isDummy)
    {
        FailureInfos = failureInfos;
    }
}
