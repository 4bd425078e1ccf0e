/*
 * Wires the settings popup: buttons that toggle sound effects and music, buttons that open it from
 * two HUD panels, close and OK buttons, and a privacy button. It publishes the mute flags and two
 * user identifiers as UI data values. Each toggle calls the audio service and then rereads both
 * mute flags. OnAppear refreshes those values, and OnRefresh runs OnDisappear followed by
 * OnAppear.
 */
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.User;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.Controllers {
    public class SettingsPopupController : IDraneDexController {
        private DraneDex draneDex;
        private AudioService audioService;
        private IUserService userService;

        public SettingsPopupController() {
            audioService = ServiceLocator.Instance.GetService<AudioService>();

            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            DraneDexPanelView view = draneDex.GetPanelView("settings_popup");
            view.AssignController(this);
            // Both buttons of each on/off pair call the same toggle, so pressing either one flips
            // the current state.
            view.GetView<DraneDexButtonView>("sfx_on").button.onClick.AddListener(ToggleSoundFX);
            view.GetView<DraneDexButtonView>("sfx_off").button.onClick.AddListener(ToggleSoundFX);
            view.GetView<DraneDexButtonView>("music_on").button.onClick.AddListener(ToggleMusic);
            view.GetView<DraneDexButtonView>("music_off").button.onClick.AddListener(ToggleMusic);
            view.GetView<DraneDexButtonView>("close").button.onClick.AddListener(CloseSettingsPopup);
            view.GetView<DraneDexButtonView>("ok").button.onClick.AddListener(CloseSettingsPopup);
            view.GetView<DraneDexButtonView>("privacy").button.onClick.AddListener(OnClickPrivacy);

            // The popup can be opened from the top bar and from the region HUD, and both open the
            // same panel.
            draneDex.GetPanelView("top_bar").GetView<DraneDexButtonView>("settings").button.onClick.AddListener(OpenSettingsPopup);
            draneDex.GetPanelView("region_hud").GetView<DraneDexButtonView>("settings").button.onClick.AddListener(OpenSettingsPopup);

            // Must be fetched before PostUserIds, which reads it.
            userService = ServiceLocator.Instance.GetService<IUserService>();
            PostUserIds();
        }

        /// <summary>
        /// Publishes the backend player id prefixed with "GS " and the user service id prefixed
        /// with "SGR " for display in the settings panel.
        /// </summary>
        public void PostUserIds() {
            string gsId = BrataRen.Framework.Services.GameBackend.GameBackendServiceUtils.GetGameSparksDeviceAuthPlayerID();
            string SGId = userService.GetUserID();

            UIDataContext.instance.SetValue("game.ui.settings.gsId", "GS " + gsId);
            UIDataContext.instance.SetValue("game.ui.settings.sgId", "SGR " + SGId);
        }

        private void OnClickPrivacy() {
            MergeKingdomServices.GetGDPRClientService().ShowPrivacyPolicySettings();
        }


        private void OpenSettingsPopup() {
            draneDex.OpenPanelView("settings_popup", true);
        }
        private void CloseSettingsPopup() {
            draneDex.ClosePanelView("settings_popup");
        }
        private void UpdateSettingsUI() {
            // Music reads IsMusicMuted and sound effects read IsMuted, so both flags stay current
            // after either toggle.
            UIDataContext.instance.SetValue("game.ui.settings.music", audioService.IsMusicMuted());
            UIDataContext.instance.SetValue("game.ui.settings.sfx", audioService.IsMuted());
        }

        private void ToggleSoundFX() {
            audioService.ToggleAudio();
            UpdateSettingsUI();
        }
        private void ToggleMusic() {
            audioService.ToggleMusic();
            UpdateSettingsUI();
        }

        public override void OnRefresh() {
            // Refresh is a disappear followed by an appear, which rereads the audio flags and user
            // ids.
            OnDisappear();
            OnAppear();
        }

        public override void OnAppear() {
            UpdateSettingsUI();
            PostUserIds();
        }

        public override void OnDisappear() {
        }
    }
}
