using StandIn;
using UnityEngine;

// The cutscenes and the language selection: a root with the scene's script (no clips: the host
// sends OnCutsceneEnd as the timeline would).
public static partial class Scenes
{
	static void RegisterCutscenes()
	{
		Engine.RegisterScene("Cutscene_Gardaro", () => Obj("Cutscene").AddComponent<Cutscene_Gardaro>());
		Engine.RegisterScene("Cutscene_Prologue", () => Obj("Cutscene"));
		Engine.RegisterScene("LanguageSelect", () => Obj("LanguageSelect", null, true));
		Engine.RegisterScene("Cutscene_LeaveFoundersIsle", () => Obj("Cutscene").AddComponent<Cutscene_LeaveFoundersIsle>());
		Engine.RegisterScene("Cutscene_EnterFelingard", () => Obj("Cutscene").AddComponent<Cutscene_EnterFelingard>());
		Engine.RegisterScene("Cutscene_Intro", () => {
			var root = Obj("Cutscene", null, true);
			Add<Cutscene_Intro>(root, "bottomCenterGroup", Group("BottomCenter", root),
				"buttonHint", Add<GamepadButton>(Image("Hint", root).gameObject, "buttonId", InputHandler.Button.Confirm));
		});
	}
}
