/*
 * Runs a demo battle loop in which a cat fights generated enemies wave by wave and spends level-up
 * points on HP or damage. Initialize wires the buttons and finds the cat's controller under the
 * game's transform. The dungeon button either starts StartBattleCoroutine or sets m_Exiting. The
 * battle coroutine alternates enemy and cat attacks and spawns each new enemy through
 * CreateNextEnemyCoroutine. It then hands off to EndBattleCoroutine, which resets the wave, HP and
 * enemy data and returns the state to NotStarted. m_CharControllers holds the cat at index 0 and
 * the current enemy at index 1.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Persistent;
using DG.Tweening;

public class CoreLoopDemoWindow : CatQuest.UI.Window
{

    public enum State
    {
        NotStarted,
        Battle,
        Max
    }

    [SerializeField] Button m_DungeonButton;
    [SerializeField] Text m_DungeonButtonText;
    [SerializeField] Text m_StatusText;
    [SerializeField] Text m_PointsText;
    [SerializeField] Text m_LevelText;
    [SerializeField] Text m_HpText;
    [SerializeField] Text m_DmgText;
    [SerializeField] Button m_AddHpButton;
    [SerializeField] Button m_AddDmgButton;
    [SerializeField] Text m_WaveText;
    /// <summary>
    /// Index 0 shows the cat's HP and index 1 shows the current enemy's HP.
    /// </summary>
    [SerializeField] Text[] m_CharHpTexts = new Text[2];

    [SerializeField] Image m_XpProgressBar;
    [SerializeField] Text m_XpProgressText;

    [SerializeField] Text m_MaxWaveText;

    /// <summary>
    /// m_Wave goes back to 1 when the dungeon is left, while m_MaxWave keeps the highest wave
    /// reached.
    /// </summary>
    int m_Wave = 1;
    int m_MaxWave;

    /// <summary>
    /// m_PrevEnemyData is the seed that each next enemy is derived from. Both fields are reset to
    /// default on exit, so every dungeon run starts again from the weakest enemy.
    /// </summary>
    EnemyData m_CurrEnemyData;
    EnemyData m_PrevEnemyData;

    CatEntity m_CatEntity;
    EnemyEntity m_EnemyEntity;
    CharController[] m_CharControllers = new CharController[2];

    /// <summary>
    /// This flag is read only at the end of a full round, so an exit request waits for the current
    /// exchange of attacks to finish.
    /// </summary>
    bool m_Exiting = false;
    Game m_Game;
    State m_State = State.NotStarted;
    /// <summary>
    /// Non-null from the start of a battle until EndBattleCoroutine clears it. It stops a second
    /// battle from being started while one is running.
    /// </summary>
    Coroutine m_BattleCoroutine = null;

    Text m_DamageTextPrefab;

    public override void Initialize( Game game )
    {
        m_Game = game;
        m_CatEntity = new CatEntity();
        m_DamageTextPrefab = Resources.Load<Text>( "Prefabs/UI/DamageFeedbackText" );
        // These placeholder values stay on screen if the cat controller is missing, because the
        // early return below skips RefreshCharHpTexts.
        m_CharHpTexts[0].text = string.Format( "Hp: {0}/{1}", 10, 10 );
        m_CharHpTexts[1].text = string.Format( "Hp: {0}/{1}", 10, 10 );
        m_MaxWave = m_Wave = 1;
        RefreshStats();
        m_StatusText.text = string.Empty;
        // The enemy HP text stays hidden until CreateNextEnemyCoroutine spawns an enemy.
        m_CharHpTexts[1].gameObject.SetActive( false );

        m_AddHpButton.onClick.AddListener( () => HandleClickAddStat( 0 ) );
        m_AddDmgButton.onClick.AddListener( () => HandleClickAddStat( 1 ) );

        Transform parent = m_Game.transform;
        Transform catTxm = parent.Find( "Cat" );
        if( catTxm )
        {
            m_CharControllers[0] = catTxm.GetComponent<CharController>();
        }
        // Without the cat's controller the dungeon button never gets a listener, so no battle can
        // start.
        if( null == m_CharControllers[0] )
        {
            Debug.LogWarning( "Can't start battle, char controller is missing." );
            return;
        }
        RefreshCharHpTexts();
        m_DungeonButtonText.text = "Start\nDungeon";
        m_DungeonButton.onClick.AddListener( () => OnClickDungeonButton() );
    }

    /// <summary>
    /// Index 0 raises HP and index 1 raises damage. Any other index only refreshes the stats.
    /// </summary>
    void HandleClickAddStat( int index )
    {
        if( m_CatEntity == null )
        {
            return;
        }
        switch( index )
        {
            case 0:
                m_CatEntity.AddHp( 1 );
                // Outside a battle the cat is restored to full HP after the increase. During a
                // battle its current HP is left as it is.
                if( m_State == State.NotStarted )
                {
                    m_CatEntity.RestoreHp();
                }
                RefreshCharHpTexts();
                break;
            case 1:
                m_CatEntity.AddPDmg( 1 );
                break;
        }
        RefreshStats();
    }

    void RefreshStats()
    {
        m_WaveText.text = "Wave: " + m_Wave;
        m_MaxWaveText.text = "Max Wave: " + m_MaxWave;
        if( m_CatEntity == null )
        {
            return;
        }
        m_LevelText.text = "Lv: " + m_CatEntity.data.stats.level;
        m_HpText.text = "Hp: " + m_CatEntity.data.stats.maxhp;
        m_DmgText.text = "Dmg: " + m_CatEntity.data.stats.pdmg;
        m_PointsText.text = "Points: " + m_CatEntity.extraStatPoints;
        int xp = m_CatEntity.data.stats.xp;
        int nextXp = m_CatEntity.currentLevelData.nextXp;
        // Float division gives the bar fraction. For example, xp 3 with nextXp 10 fills the bar to
        // 0.3.
        m_XpProgressBar.fillAmount = xp / (float)nextXp;
        m_XpProgressText.text = $"{xp}/{nextXp}";
        // This only hides the stat buttons. They are shown again in the battle loop when the cat
        // levels up.
        if( m_CatEntity.extraStatPoints <= 0 )
        {
            SetAddStatPointsEnabled( false );
        }
    }

    void RefreshCharHpTexts()
    {
        if( m_CatEntity != null )
        {
            m_CharHpTexts[0].text = "Hp: " + m_CatEntity.data.stats.hp + "/" + m_CatEntity.data.stats.maxhp;
        }
        if( m_EnemyEntity != null )
        {
            m_CharHpTexts[1].text = "Hp: " + m_EnemyEntity.data.stats.hp + "/" + m_EnemyEntity.data.stats.maxhp;
        }
    }

    /// <summary>
    /// In NotStarted this starts a battle unless one is already running. In Battle it only sets the
    /// exit flag, which the loop checks at the end of each round.
    /// </summary>
    public void OnClickDungeonButton()
    {
        switch( m_State )
        {
            case State.NotStarted:
                {
                    if( m_BattleCoroutine != null )
                    {
                        return;
                    }
                    m_BattleCoroutine = StartCoroutine( StartBattleCoroutine() );
                }
                break;
            case State.Battle:
                {
                    m_Exiting = true;
                }
                break;
        }
    }

    /// <summary>
    /// Takes the previous enemy, raises level, xp, hp and pdmg by one each, and sets maxhp to the
    /// new hp. The result is stored as the new previous. Starting from zeroed data, the first enemy
    /// has 1 in each of these stats, the second has 2, and so on.
    /// </summary>
    void GetNextEnemyData( ref EnemyData data )
    {
        data = m_PrevEnemyData;
        ++data.stats.level;
        ++data.stats.xp;
        ++data.stats.hp;
        ++data.stats.pdmg;
        data.stats.maxhp = data.stats.hp;
        m_PrevEnemyData = data;
    }

    /// <summary>
    /// Works even when no enemy exists, because of the null check. The enemy HP text is hidden in
    /// either case.
    /// </summary>
    void DestroyEnemyController()
    {
        if( null != m_CharControllers[1] )
        {
            Destroy( m_CharControllers[1].gameObject );
            m_CharControllers[1] = null;

        }
        m_CharHpTexts[1].gameObject.SetActive( false );
    }

    /// <summary>
    /// Projects the world position to the screen and spawns a "-amount" label there. The label
    /// rises 20 units over 1.5 s and fades out over 1 s after a 0.5 s delay. Both the rise and the
    /// fade end at 1.5 s, and the label is destroyed when the fade completes.
    /// </summary>
    void CreateDamageText( Vector3 worldPosition, int amount )
    {
        Vector3 screenPosition = m_Game.worldCamera.WorldToScreenPoint( worldPosition );
        Text text = m_Game.guiSystem.InstantiateElement<Text>( m_DamageTextPrefab, screenPosition );
        text.text = "-" + amount;
        text.rectTransform.DOAnchorPosY( text.rectTransform.anchoredPosition.y + 20f, 1.5f );
        text.DOFade( 0f, 1f ).SetDelay( 0.5f ).OnComplete( () =>
        {
            Destroy( text.gameObject );
        } );
    }

    void SetAddStatPointsEnabled( bool value )
    {
        m_AddHpButton.gameObject.SetActive( value );
        m_AddDmgButton.gameObject.SetActive( value );
    }

    /// <summary>
    /// The old enemy is removed, and the new enemy's data and entity are built before the prefab
    /// loads, so the HP refresh below already sees the new entity.
    /// </summary>
    IEnumerator CreateNextEnemyCoroutine()
    {
        DestroyEnemyController();

        Debug.Log( "Creating next enemy.." );
        GetNextEnemyData( ref m_CurrEnemyData );
        m_EnemyEntity = new EnemyEntity();
        m_EnemyEntity.Initialize( m_CurrEnemyData );

        ResourceRequest request = Resources.LoadAsync<CharController>( "Prefabs/Entity/Monster" );
        yield return request;
        CharController prefab = request.asset as CharController;
        m_CharControllers[1] = Instantiate( prefab );
        m_CharControllers[1].transform.SetParent( m_Game.transform );
        // The enemy starts fully transparent so that the fade-in below brings it in from nothing.
        m_CharControllers[1].SetColorAlpha( 0f );
        m_CharHpTexts[1].gameObject.SetActive( true );
        RefreshCharHpTexts();

        yield return StartCoroutine( m_CharControllers[1].FadeInCoroutine() );
        Debug.Log( "Creating next enemy.. DONE." );
    }

    /// <summary>
    /// After a 1.5 s pause this puts everything back to the pre-battle state but keeps m_MaxWave.
    /// m_BattleCoroutine is cleared so the button can start a new run.
    /// </summary>
    IEnumerator EndBattleCoroutine()
    {
        m_StatusText.text = "Exiting Dungeon..";
        yield return new WaitForSeconds( 1.5f );
        DestroyEnemyController();
        m_CatEntity.RestoreHp();
        RefreshCharHpTexts();
        m_Wave = 1;
        RefreshStats();
        m_StatusText.text = string.Empty;
        m_State = State.NotStarted;
        m_DungeonButtonText.text = "Start\nDungeon";
        m_Exiting = false;
        m_BattleCoroutine = null;
        m_CurrEnemyData = m_PrevEnemyData = default( EnemyData );
    }

    /// <summary>
    /// Each round has the enemy attack first, then the cat. If the cat dies, the loop breaks at
    /// once without checking m_Exiting. If the enemy dies, the cat gains its xp, the wave advances
    /// and a new enemy is spawned before the next round.
    /// </summary>
    IEnumerator StartBattleCoroutine()
    {
        m_State = State.Battle;
        m_StatusText.text = "Entering Dungeon..";
        m_DungeonButtonText.text = "Exit\nDungeon";
        yield return StartCoroutine( CreateNextEnemyCoroutine() );
        yield return new WaitForSeconds( 1.5f );
        m_StatusText.text = "Battle..";
        int damageAmount;
        while( true )
        {
            yield return StartCoroutine( m_CharControllers[1].AttackCoroutine() );
            damageAmount = m_EnemyEntity.data.stats.pdmg;
            m_CatEntity.TakeDamage( damageAmount );
            RefreshCharHpTexts();
            // The damage text is offset slightly up and to the right of the cat. The enemy's label
            // below is offset up and to the left.
            CreateDamageText( m_CharControllers[0].transform.position + new Vector3( 0.1f, 0.1f, 0f ), damageAmount );
            if( m_CatEntity.IsAlive() == false )
            {
                break; 
            }

            yield return new WaitForSeconds( 1.5f );
            yield return StartCoroutine( m_CharControllers[0].AttackCoroutine() );
            damageAmount = m_CatEntity.data.stats.pdmg;
            m_EnemyEntity.TakeDamage( damageAmount );
            RefreshCharHpTexts();
            CreateDamageText( m_CharControllers[1].transform.position + new Vector3( -0.1f, 0.1f, 0f ), damageAmount );
            if ( m_EnemyEntity.IsAlive() == false )
            {
                m_CatEntity.AddXp( m_EnemyEntity.data.stats.xp );
                if( m_CatEntity.wasLeveledUp )
                {
                    // A level-up shows the stat buttons again, and RefreshStats hides them once
                    // the points are spent.
                    SetAddStatPointsEnabled( true );
                    m_StatusText.text = "Level Up!!!";
                    yield return new WaitForSeconds( 1f );
                }

                yield return StartCoroutine( m_CharControllers[1].FadeOutCoroutine() );

                m_Wave++;
                // m_MaxWave only ever grows. For example, reaching wave 4 after a best of 3 makes
                // it 4.
                if ( m_MaxWave < m_Wave )
                {
                    m_MaxWave = m_Wave;
                }
                RefreshStats();

                m_StatusText.text = "Next Wave..";
                yield return new WaitForSeconds( 1.5f );
                yield return StartCoroutine( CreateNextEnemyCoroutine() );
                RefreshCharHpTexts();
                m_StatusText.text = "Battle..";
                yield return new WaitForSeconds( 1.5f );
            }
            else
            {
                yield return new WaitForSeconds( 1.5f );
            }
            // The exit flag is checked only here, so leaving mid-round still lets both attacks of
            // that round play out.
            if( m_Exiting )
            {
                break;
            }
        }

        yield return StartCoroutine( EndBattleCoroutine() );
    }

}
