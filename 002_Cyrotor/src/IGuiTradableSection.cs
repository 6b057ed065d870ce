/*
 * Groups IGuiTradable entries under a named section with a description, a TradableCategory and a
 * TradableSectionGuiElement. IsValid takes an Empire and a FailureInfo list, and GetFullTitle
 * leaves word wrap off unless asked.
 */
using System.Collections.Generic;

public interface IGuiTradableSection
{
    Cyrotor.StaticString Name { get; }

    string Description { get; }

    TradableSectionGuiElement TradableSectionGuiElement { get; set; }

    TradableCategory TradableCategory { get; set; }

    List<IGuiTradable> GuiTradables { get; set; }

    bool IsValid(Empire empire, List<FailureInfo> failureInfos);

    string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false);

    void RefreshGuiTradables();
}
