/*
 * Backs a dialog with two commands. Each command closes the dialog, and if DoNotShowAgain is
 * ticked it turns the dialog off in the preferences; ShowPromotion also opens the stored URL.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Selberex.Preferences;

namespace Selberex.Util {
	internal class SuperCCSpecialDialogViewModel {
		public bool DoNotShowAgain { get; set; }
		public ICommand ShowPromotionCommand { get; private set; }
		public ICommand DontShowPromotionCommand { get; private set; }

		private readonly SuperCCSpecialDialog _superCCSpecialDialog;
		private readonly string _url;

		public SuperCCSpecialDialogViewModel(SuperCCSpecialDialog superCCSpecialDialog, string url) {
			_superCCSpecialDialog = superCCSpecialDialog;
			_url = url;
			ShowPromotionCommand = new RelayCommand(ShowPromotion);
			DontShowPromotionCommand = new RelayCommand(DontShowPromotion);
		}

		private void SaveDontShowDialogResult() {
			if (DoNotShowAgain) {
				Preferences.Preferences.Instance.SetSuperCCSpecialEnabled(false);
			}
		}

		private void DontShowPromotion() {
			_superCCSpecialDialog.Close();
			SaveDontShowDialogResult();
		}

		private void ShowPromotion() {
			_superCCSpecialDialog.Close();
			// UseShellExecute lets the system open the URL with its default handler.
			Process.Start(new ProcessStartInfo(_url) { UseShellExecute = true });
			SaveDontShowDialogResult();
		}
	}
}
