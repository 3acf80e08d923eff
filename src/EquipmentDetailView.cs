/*
 * Shows how a selected piece of equipment would change health, attack, defense and magic compared
 * with what is equipped in the same slot. It also shows the lives counter and the nine-lives
 * group. Awake fixes the text order and colours, Start keeps the counter in step with livesLeft,
 * and SetData fills in the stat differences.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class EquipmentDetailView : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI hp;

    [SerializeField]
    TextMeshProUGUI atk;

    [SerializeField]
    TextMeshProUGUI def;

    [SerializeField]
    TextMeshProUGUI mag;

    Color textColorPos;

    Color textColorNeg;

    TextMeshProUGUI[] texts;

    [SerializeField]
    CanvasGroup nineLivesGroup;

    [SerializeField]
    TextMeshProUGUI lifeCounter;

    void Awake()
    {
        // This order must match the indices of diffs in SetData: 0 health, 1 attack, 2 defense, 3
        // magic.
        texts = new TextMeshProUGUI[] { hp, atk, def, mag };

        textColorPos = Game.instance.staticGameData.values.typography.mediumGreenTextColor;
        textColorNeg = Game.instance.staticGameData.values.typography.redTextColor;
    }

    void Start()
    {
        Game.instance.gameData.mew.livesLeft.Subscribe( v => {
            lifeCounter.text = v.ToString();
        } ).AddTo( this );
    }

    public void SetData( Equipment selectedEquip )
    {
        // This is set before the null check, so the group's visibility updates even when nothing
        // is selected.
        nineLivesGroup.alpha = MewGameManager.Instance.IsModifierActive( MewGameModifiers.NineLives ) ? 1 : 0;

        if ( selectedEquip == null )
        {
            for ( int i = 0; i < 4; i++ )
            {
                texts[i].gameObject.SetActive( false );
            }

            return;
        }

        int[] diffs = new int[4];

        int[] equipped = Game.instance.gameData.player.equipment.equipped;
        // The equipped array is indexed by part type, and -1 marks an empty slot. For an empty
        // slot the selected item's raw stats are shown as the change.
        int toDiffWith = equipped[( byte )selectedEquip.staticData.partType];
        if ( toDiffWith != -1 )
        {
            Equipment toDiffEquip = Game.instance.equipmentManager.GetEquipment( toDiffWith );
            diffs[0] = selectedEquip.health - toDiffEquip.health;
            diffs[1] = selectedEquip.attack - toDiffEquip.attack;
            diffs[2] = selectedEquip.defense - toDiffEquip.defense;
            diffs[3] = selectedEquip.magic - toDiffEquip.magic;

        }
        else
        {
            diffs[0] = selectedEquip.health;
            diffs[1] = selectedEquip.attack;
            diffs[2] = selectedEquip.defense;
            diffs[3] = selectedEquip.magic;
        }

        // A zero difference hides its text. A positive one is green with a "+" sign, for example 7
        // against 4 shows "+3". A negative one is red and carries its own minus sign, for example
        // 3 against 5 shows "-2".
        for( int i = 0; i < 4; i++ )
        {
            int diff = diffs[i];
            var toUpdate = texts[i];
            toUpdate.gameObject.SetActive( diff != 0 );
            if ( diff > 0 )
            {
                toUpdate.color = textColorPos;
                toUpdate.text = string.Format( "+{0}", diff );
            } else if ( diff < 0 )
            {
                toUpdate.color = textColorNeg;
                toUpdate.text = string.Format( "{0}", diff );
            }
        }
    }
}
