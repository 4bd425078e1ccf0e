/*
 * Handles the kingdom name popup. Every edit of the input field passes through SetName, which
 * stores the text cut to MAX_CHAR characters. The set-name button runs SaveName on the stored
 * value: names shorter than 3 characters are ignored, and names with an invalid character are
 * replaced in the field by an error text. Any other name is saved, sent to the server with the
 * player data, used as the tracker nickname, and the popup closes.
 */
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.Controllers
{
    public class KingdomNamePopupController
    {
        private DataProvider dataProvider;
        private DraneDex draneDex;
        private DraneDexPanelView panel;
        private string name;
        private PersistenceManager persistenceManager;
        /// <summary>
        /// Limit for name length; 12 typed characters are cut to the first 10.
        /// </summary>
        public const int MAX_CHAR = 10;

        public KingdomNamePopupController(PersistenceManager persistenceManager)
        {
            this.dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            this.draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            this.panel = this.draneDex.GetPanelView("kingdom_name");
            DraneDexButtonView setKingdomNameButton = this.panel.GetView<DraneDexButtonView>("setName");
            setKingdomNameButton.button.onClick.AddListener(this.SaveName);

            DraneDexRectView inputfield = this.panel.GetView<DraneDexRectView>("inputField");
            InputField inputFieldBinding = inputfield.GetComponent<InputField>();
            inputFieldBinding.onValueChanged.AddListener((name) =>
                {
                    this.SetName(name);
                }
            );

            this.persistenceManager = persistenceManager;
        }

        // ------------------------------------ PRIVATE METHODSS ---------------------------//
        private void SaveName()
        {
            if (string.IsNullOrEmpty(this.name) || this.name.Length < 3) return;

            if (MergeKingdomUtils.ContainsInvalidCharacter(this.name))
            {
                var inputFieldView = this.panel.GetView<DraneDexRectView>("inputField");
                var inputFieldComponent = inputFieldView.GetComponent<InputField>();
                // Setting the text without notify keeps the error text from being stored as the
                // name through onValueChanged.
                inputFieldComponent.SetTextWithoutNotify("Contains invalid character");
                // With the name cleared, pressing the button again does nothing until the player
                // types again.
                this.name = string.Empty;
            }
            else
            {
                this.persistenceManager.SetKingdomName(this.name);
                this.persistenceManager.SaveServerPlayerData();
                this.draneDex.ClosePanelView("kingdom_name");
                MultiplayerTracker.SetNickname(this.name);
            }
        }

        private void SetName(string name)
        {
            this.name = name;
            if (name.Length > MAX_CHAR)
            {
                this.name = name.Substring(0, MAX_CHAR);
                var field = this.panel.GetView<DraneDexRectView>("inputField");
                var component = field.GetComponent<InputField>(); ;
                // Setting the text raises onValueChanged again, which calls SetName with the
                // 10-character text; that text is no longer too long, so the cycle stops there.
                component.text = this.name;
            }
        }
    }
}
