using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;

/// <summary>
/// The credits, opened from the main menu. Its header, line, paragraph and image items lie in its
/// prefab; showing it starts the credit music through the audio modules, and leaving it (the close
/// buttons, right click or exit, as GuiScreen handles them) stops the music and goes back to the main menu.
/// </summary>
public class CreditScreen : GuiScreen, IInputHandler
{
    public override bool HandleInput(StaticString inputAction)
    {
        if (base.HandleInput(inputAction))
        {
            Gui.GuiService.ShowWindow<MainMenuScreen>(false);
            return true;
        }
        return false;
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        IAudioModulesService audioModulesService = Services.GetService<IAudioModulesService>();
        if (audioModulesService != null)
        {
            audioModulesService.SendEventToAudioModules(Audio.ModuleEvents.CreditScreenShow);
        }
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
        IAudioModulesService audioModulesService = Services.GetService<IAudioModulesService>();
        if (audioModulesService != null)
        {
            audioModulesService.SendEventToAudioModules(Audio.ModuleEvents.CreditScreenHide);
        }
    }
}
