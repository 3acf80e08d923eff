/*
 * Configures a chest trigger. On Awake it picks the chest sprite from type. It also reports an
 * effective level, which switches to mewLevel when mew settings are enabled and the current game
 * is a mew game.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class ChestTrigger : GameTrigger
{
    public int respawnTime;
    public string chestPoolId;
    public bool randomizeLevel;
    public bool useMewSettings;
    public ChestType type;

    [FormerlySerializedAs("level"), Range(1, 99)]
    public int baseLevel = 1;

    [Range(1, 100)] public int minLevel = 1;
    [Range(1, 100)] public int maxLevel = 10;

    [Range(1, 99)] public int mewLevel = 1;

    /// <summary>
    /// Example: with useMewSettings true, baseLevel 5 and mewLevel 20, this gives 20 in a mew game
    /// and 5 otherwise. With useMewSettings false it always gives baseLevel.
    /// </summary>
    public int level
    {
        get
        {
            if (useMewSettings)
            {
                return !Game.instance.gameData.mew
                    .isMewGame ? baseLevel : mewLevel;
            }

            return baseLevel;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        var renderers = GetComponentsInChildren<SpriteRenderer>();
        // Needs at least two child SpriteRenderers: the chest body and a second sprite. Invisible
        // hides both.
        switch (type)
        {
            case ChestType.Regular:
                renderers[0].sprite = SpriteLoader.Get("Sprites/foreground", "chest_regular");
                renderers[1].enabled = true;
                break;
            case ChestType.Gold:
                renderers[0].sprite = SpriteLoader.Get("Sprites/foreground", "chest_gold");
                renderers[1].enabled = true;
                break;
            case ChestType.Invisible:
                renderers[0].enabled = false;
                renderers[1].enabled = false;
                break;
        }
    }
}
