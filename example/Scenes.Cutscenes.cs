using StandIn;
using UnityEngine;

// The cutscenes and the language selection: a root named after the scene, with the scene's script
// (no clips: the host sends OnCutsceneEnd as the timeline would).
public static partial class Scenes
{
	static void RegisterCutscenes()
	{
		Engine.RegisterScene("Cutscene_Gardaro", () => Obj("Cutscene_Gardaro").AddComponent<Cutscene_Gardaro>());
		Engine.RegisterScene("Cutscene_Prologue", () => Obj("Cutscene_Prologue"));
		Engine.RegisterScene("LanguageSelect", () => Obj("LanguageSelect", null, true));
		Engine.RegisterScene("Cutscene_LeaveFoundersIsle", () => Obj("Cutscene_LeaveFoundersIsle").AddComponent<Cutscene_LeaveFoundersIsle>());
		Engine.RegisterScene("Cutscene_EnterFelingard", () => Obj("Cutscene_EnterFelingard").AddComponent<Cutscene_EnterFelingard>());
		Engine.RegisterScene("Cutscene_Intro", () => {
			var root = Obj("Cutscene_Intro", null, true);
			Add<Cutscene_Intro>(root, "bottomCenterGroup", Group("BottomCenter", root),
				"buttonHint", Add<GamepadButton>(Image("Hint", root).gameObject, "buttonId", InputHandler.Button.Confirm));
		});
	}
}
