/*
 * A window with a leave button. Every click listener is removed from that button when the window
 * is destroyed, and its initialization does nothing.
 */
using CatQuest;
using CatQuest.UI;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CatQuest.UI
{
    public class DungeonWindow : Window
    {

        [SerializeField] private Button m_LeaveButton;

        private void OnDestroy()
        {
            m_LeaveButton.onClick.RemoveAllListeners();
        }

        public override void Initialize( Game game )
        {
        }

    }
}
