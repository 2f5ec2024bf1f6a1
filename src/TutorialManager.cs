/*
 * Runs one-time tutorial steps and records each finished step as a flag on the player, both
 * locally and through the network. StartTutorialStep skips finished steps, remembers the current
 * step and its callback, and starts that step's display. Some steps finish when their helper is
 * dismissed; others need FinishTutorialStep to be called from elsewhere. Build and GoToWheel also
 * count as done once the player has bought a building or spun.
 */
using System;
using DG.Tweening;
using System.Collections.Generic;

internal class TutorialManager : Singleton<TutorialManager> {
	TutorialStep? currentStep;
	Action currentStepCallback;

	/// <summary>
	/// Maps each step to its flag name in the player's tutorial state.
	/// </summary>
	Dictionary<TutorialStep, string> tutorialStepMap = new Dictionary<TutorialStep, string> {
		{ TutorialStep.Welcome, "firstIslandPopupShown" },
		{ TutorialStep.Build, "shopHighlighted" },
		{ TutorialStep.GoToWheel, "wheelButtonHighlighted" },
		{ TutorialStep.Steal, "stealPopupShown" },
		{ TutorialStep.ShopButton, "shopButton" },
		{ TutorialStep.NavigateToMap, "navigateToMapPopupShown" },
		{ TutorialStep.DailyOffer, "dailyOfferBubbleShown" }
	};

	public void StartTutorialStep(TutorialStep step, Action callback = null) {
		if (IsTutorialStepCompleted(step)) {
			return;
		}

		currentStep = step;
		currentStepCallback = callback;

		switch (step) {
			case TutorialStep.Welcome:
				OnboardingHelper.Display("tutorial_welcome_message", OnboardingImage.Happy, delegate () {
					FinishTutorialStep(TutorialStep.Welcome);
				});
				break;

			case TutorialStep.Build: {
					DOVirtual.DelayedCall(0.3f, GameManager.Instance.islandView.IslandShop.StartBuildTutorial);
				}
				break;

			case TutorialStep.GoToWheel:
				// After 3.5 s the island shop is hidden and a helper is shown. Dismissing it
				// starts the navigation bar's wheel tutorial instead of finishing the step.
				DOVirtual.DelayedCall(3.5f, delegate () {
					GameManager.Instance.islandView.HideIslandShop();

					OnboardingHelper.Display("tutorial_go_to_wheel_message", OnboardingImage.Lightning, delegate () {
						UIManager.Instance.navigationBar.StartGoToWheelTutorial();
					});
				});
				break;

			case TutorialStep.Steal:
				GameManager.Instance.steal.StartStealTutorial();
				break;

			case TutorialStep.NavigateToMap:
				OnboardingHelper.Display("tutorial_nav_to_map_message", OnboardingImage.Happy, delegate () {
					FinishTutorialStep(TutorialStep.NavigateToMap);
				});
				break;

			case TutorialStep.ShopButton:
				OnboardingHelper.Display("tutorial_shop_message", OnboardingImage.Happy, delegate () {
					FinishTutorialStep(TutorialStep.ShopButton);
				});
				break;
		}
	}

	public void FinishTutorialStep(TutorialStep step, Action callback = null) {
		// For the step in progress, both callbacks run at once without waiting for the server, and
		// the current step is cleared. Otherwise only the flag is set, and the callback waits for
		// the network reply.
		if (currentStep.HasValue && currentStep.GetValueOrDefault() == step) {
			SetTutorialStepComplete(currentStep.GetValueOrDefault());
			if (currentStepCallback != null) {
				currentStepCallback();
			}
			if (callback != null) {
				callback();
			}
			currentStep = null;
			currentStepCallback = null;
		} else {
			SetTutorialStepComplete(step, callback);
		}
	}

	public void SetTutorialStepComplete(TutorialStep step, Action callback = null) {
		// An already set flag returns early, and the callback is then never called.
		if (UserState.CurrentPlayer.tutorialState.GetBoolean(tutorialStepMap[step])) {
			return;
		}

		NetworkManager.Instance.UpdateTutorialState(tutorialStepMap[step], true, delegate (NetworkResponse r) {
			if (callback != null) {
				callback();
			}
		});
		// The local flag is set right after the request is sent, not when it is answered.
		UserState.CurrentPlayer.tutorialState[tutorialStepMap[step]] = true;
	}

	public bool IsTutorialStepCompleted(TutorialStep step) {
		if (step == TutorialStep.Build && UserState.CurrentPlayer.buildingsPurchased > 0) {
			return true;
		}
		if (step == TutorialStep.GoToWheel && UserState.CurrentPlayer.spinCount > 0) {
			return true;
		}

		return UserState.CurrentPlayer.tutorialState.ContainsKey(tutorialStepMap[step]) && UserState.CurrentPlayer.tutorialState.GetBoolean(tutorialStepMap[step]);
	}

	public bool ShouldShowNavBtn(SideNavigationButton button) {
		switch (button) {
			case SideNavigationButton.Wheel:
				// Comparing a null currentStep gives false, so the wheel button is hidden until
				// the step starts or is done.
				return IsTutorialStepCompleted(TutorialStep.GoToWheel) || currentStep == TutorialStep.GoToWheel;
			case SideNavigationButton.Island:
				return true;
			case SideNavigationButton.Friends:
				return FacebookConnect.IsSupported && (UserState.CurrentPlayer.isLoginDialogShown || UserState.CurrentPlayer.fbUserID != null);
		}

		return true;
	}
}
