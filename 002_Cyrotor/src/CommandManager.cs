/*
 * Extends the framework command manager: it turns MatchCase off, binds the localization service
 * after the base services, and copies every command output to the diagnostics log.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;

public class CommandManager : Cyrotor.Unity.Framework.CommandManager {
	public CommandManager() {
	}

	public override IEnumerator BindServices() {
		yield return base.BindServices();
		ILocalizationService localizationService = null;
		yield return base.BindService<ILocalizationService>((ILocalizationService service) => {
			localizationService = service;
		});
	}

	protected override void Awake() {
		base.Awake();
		// Set after base.Awake so this value replaces whatever the base class sets.
		this.MatchCase = false;
	}

	protected override void OnOutput(CommandOutputEventArgs e) {
		base.OnOutput(e);
		Cyrotor.Diagnostics.Log(e.Output);
	}
}
