// The scenes' contents: what each scene and each Resources.Load path holds, as the engine stand-in builds them.
// Unassigned inspector fields are filled by the stand-in (placeholders, or the scene's object of that type);
// only what the code reads through a given object is set here.
using System;
using System.Linq;
using System.Reflection;
using CompanyModule;
using LiveEventsModule;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Start
{
	public static partial class Scenes
	{
		/// <summary>
		/// Builds the loader and lobby scenes and the lobby's prefabs in code. Register maps scene
		/// names and Resources.Load paths to builder delegates in FrameLoop.Scenes and
		/// FrameLoop.Assets, so nothing is built until a scene loads or a path is loaded; it ends
		/// by handing the battle entries to RegisterBattle. Add, Child and Off create objects with
		/// their components, and Prefab registers a UI prefab once by name and then loads it.
		/// BuildLoader creates the managers; BuildLobby creates the network manager each time,
		/// builds the persistent UI canvas with every panel only once, and then runs WirePrefabs
		/// and Animations.Wire last so that both passes see every component.
		/// </summary>
		public const string Splash = "Splash", First = "Loader", Lobby = "Lobby";

		/// <summary>Registers the scenes in build order (the splash 0, Loader 1, Lobby 2, battles from 3: AudioManager
		/// reads build indices above 2 as battles) and the lobby's prefabs. The start skips the splash (it turns the
		/// log off). The scenes that RegisterBattle adds to FrameLoop.Scenes become NGNetworkManager's play scenes.</summary>
		public static void Register()
		{
			// Each entry is a delegate that runs only when its scene is loaded, so registering a
			// scene costs nothing until then.
			FrameLoop.Scenes[Splash] = () => Add(null, "Splash", typeof(FenretoSplashScreen));
			FrameLoop.Scenes[First] = BuildLoader;
			FrameLoop.Scenes[Lobby] = BuildLobby;
			// BuildLobby loads this path for NGNetworkManager.lobbyPlayerPrefab, so it must be
			// registered before the Lobby scene builds.
			FrameLoop.Assets["LobbyPlayer"] = () => Add(null, "LobbyPlayer", typeof(LobbyPlayer));
			FrameLoop.Assets["BackgroundCamera"] = () => Add(null, "BackgroundCamera", typeof(DontDestroyOnLoad), typeof(Camera));
			// Registering this name here means that when WirePrefabs later calls
			// Prefab("IapOfferPlate", ...) for IapOffersCreator.DiscountItemTemplate, Prefab finds
			// the key already set and keeps this builder, templates included, instead of its plain
			// one.
			FrameLoop.Assets["Lobby/IapOfferPlate"] = () =>
			{
				// The root is built under no parent, and Add gives a RectTransform only to
				// children, so one is listed explicitly to make the plate a UI object.
				var plate = Add(null, "IapOfferPlate", typeof(RectTransform), typeof(IapOfferPlate)).GetComponent<IapOfferPlate>();
				// The three templates are children, so each gets a RectTransform from Add.
				plate.UnitTemplate = Add(plate.transform, "Unit", typeof(CardCollectionItem));
				plate.CommandTemplate = Add(plate.transform, "Command", typeof(CardCollectionItem));
				plate.PurchaseButton = Add(plate.transform, "Buy", typeof(IapPurchaseButton));
				return plate.gameObject;
			};
			// Registered ahead of Prefab for the same reason as the offer plate:
			// CompanySearchPanel's _searchItemRes resolves to this name, and the item carries both
			// components on one object.
			FrameLoop.Assets["Lobby/CompanySearchItem"] = () => Add(null, "CompanySearchItem", typeof(RectTransform), typeof(CompanySearchItem), typeof(CheckCompanyInfoButton));
			FrameLoop.Assets["Lobby/VisualMemberInfoItem"] = () =>   // a company member's row, with one action button per action
			{
				// The row is a root holding VisualMemberInfoItem; Child then adds an "Actions"
				// child under it holding CompanyMemberActions, which is what this line keeps.
				var actions = Child<CompanyMemberActions>(Add(null, "MemberRow", typeof(RectTransform), typeof(VisualMemberInfoItem)).transform, "Actions");
				// One button per value of ActionType, in Enum.GetValues order (by underlying
				// value), each named after its value and told which action it performs.
				actions._buttons = Enum.GetValues(typeof(CompanyMemberInteractionButton.ActionType)).Cast<CompanyMemberInteractionButton.ActionType>()
					.Select(a => { var b = Child<CompanyMemberInteractionButton>(actions, a.ToString()); b._action = a; return b; }).ToArray();
				// Returns the row rather than the Actions child, so the prefab's root is the
				// object holding VisualMemberInfoItem, which CompanyInfoPanel's _memberItemRes
				// expects.
				return actions.transform.parent.gameObject;
			};
			FrameLoop.Assets["Lobby/RankDivider"] = () =>   // a division's heading in the rank list
			{
				// Loaded directly by BuildLobby for RankList.dividerPrefab, not through Prefab, so
				// it has no "Lobby/" default builder to fall back on.
				var divider = Add(null, "RankDivider", typeof(RectTransform));
				Add(divider.transform, "ClassDividerLabel", typeof(TextMeshProUGUI));
				return divider;
			};
			// TweenToPosition matches a row of the Animations table, so Wire gives this arrow an
			// Animator with the pointer controller. Registering it here also decides what
			// GUIManager's tutorialHighlightPrefab gets from Prefab("TutorialHLArrow", ...).
			FrameLoop.Assets["Lobby/TutorialHLArrow"] = () => Animations.Wire(Add(null, "TutorialHLArrow", typeof(RectTransform), typeof(TutorialHLArrow), typeof(TweenToPosition)));
			// Battle registration runs last; the scenes it adds must already be in
			// FrameLoop.Scenes when BuildLobby computes NGNetworkManager.scenes.
			RegisterBattle();
		}

		/// <summary>Battle scenes and prefabs (another file of Start/).</summary>
		static partial void RegisterBattle();

		/// <summary>Adds an object holding the given components (in that order) under the parent (null: a root);
		/// objects under a parent are UI objects (RectTransform).</summary>
		public static GameObject Add(Transform parent, string name, params Type[] components)
		{
			// Roots keep a plain Transform; children get a RectTransform at construction so they
			// lay out as UI.
			var go = parent == null ? new GameObject(name) : new GameObject(name, typeof(RectTransform));
			// With worldPositionStays false the child keeps its local position, rotation and scale
			// instead of being moved to keep its world pose.
			if (parent != null)
				go.transform.SetParent(parent, false);
			// Components go on in the order given, which is the order their objects see them
			// added.
			foreach (var c in components)
				go.AddComponent(c);
			return go;
		}

		/// <summary>Adds a child of the owner holding T (and the other components); returns its T.</summary>
		public static T Child<T>(Component owner, string name, params Type[] more) where T : Component
		{
			// Prepend puts T ahead of the extras, so T is added first; e.g.
			// Child<ChangeMenuButton>(army, "Officers", typeof(Button)) adds ChangeMenuButton,
			// then Button, and returns the ChangeMenuButton.
			return (T)Add(owner.transform, name, more.Prepend(typeof(T)).ToArray()).GetComponent(typeof(T));
		}

		/// <summary>Adds an inactive object (a panel, popup or dialog shown later).</summary>
		public static GameObject Off(Transform parent, string name, params Type[] components)
		{
			var go = Add(parent, name, components);
			// Deactivated only after all components are on, so the panel is complete but hidden
			// until something activates it.
			go.SetActive(false);
			return go;
		}

		/// <summary>Prefab fields of the lobby's components: (owner, GameObject field, the component that the code takes
		/// from each copy). Each gets a prefab holding that component.</summary>
		static readonly (Type owner, string field, Type part)[] PrefabFields =
		{
			(typeof(LobbyMainMenu), "TooltipPrefab", typeof(InformationTooltip)), (typeof(GUIManager), "tutorialHighlightPrefab", typeof(TutorialHLArrow)),
			(typeof(CardCollectionMenu), "UnitCardPrefab", typeof(CardCollectionItem)), (typeof(CardCollectionMenu), "CommandCardPrefab", typeof(CardCollectionItem)),
			(typeof(CardCollectionMenu), "UnownedUnitCardPrefab", typeof(CardCollectionItemPreview)), (typeof(CardCollectionMenu), "UnownedCommandCardPrefab", typeof(CardCollectionItemPreview)),
			(typeof(CardCollectionMenu), "SelectedUnitCardPrefab", typeof(CardCollectionSelectedItem)), (typeof(CardCollectionMenu), "SelectedCommandCardPrefab", typeof(CardCollectionSelectedItem)),
			(typeof(CardSelectionSlot), "UnitCardPrefab", typeof(CardCollectionItem)), (typeof(CardSelectionSlot), "CommandCardPrefab", typeof(CardCollectionItem)),
			(typeof(CardInfoUpgrade), "UnitCard", typeof(CardCollectionItem)), (typeof(CardInfoUpgrade), "CommandCard", typeof(CardCollectionItem)),
			(typeof(CardStatsPanel), "UnitCardPrefab", typeof(CardCollectionItem)), (typeof(CardStatsPanel), "CommandCardPrefab", typeof(CardCollectionItem)),
			(typeof(CardStatsPanel), "statsLabelPrefab", typeof(StatsLabel)), (typeof(CardSellMenu), "SellableUnitPrefab", typeof(SellableUnit)),
			(typeof(OfficerInfoPanel), "UnitCardPrefab", typeof(CardCollectionItem)), (typeof(OfficerInfoPanel), "CommandCardPrefab", typeof(CardCollectionItem)),
			(typeof(OfficerVisualItem), "UnitCardPrefab", typeof(CardCollectionItem)), (typeof(OfficerVisualItem), "CommandCardPrefab", typeof(CardCollectionItem)),
			(typeof(LevelupMenu), "m_UnitItem", typeof(CardCollectionItem)), (typeof(LevelupMenu), "m_CommandItem", typeof(CardCollectionItem)),
			(typeof(AchievementInfo), "listItemPrefab", typeof(AchievementMedal)), (typeof(AchievementList), "listItemPrefab", typeof(AchievementListItem)),
			(typeof(ChatModule.ChatView), "_chatItemPrefab", typeof(ChatItem)), (typeof(ChatModule.ChatView), "SocialEventPrefab", typeof(ChatSocialEventItem)),
			(typeof(ChatModule.ChatView), "FriendlyBattleRequestPrefab", typeof(ChatFriendlyBattleRequestItem)),
			(typeof(CompanyInfoPanel), "_memberItemRes", typeof(VisualMemberInfoItem)), (typeof(CompanySearchPanel), "_searchItemRes", typeof(CompanySearchItem)),
			(typeof(SelectBadgePanel), "_badgeListItemRes", typeof(BadgeListItem)), (typeof(ControlDailyOperations), "DailyOperationItem", typeof(DOProgress)),
			(typeof(DailyRewardCreator), "RewardPlateTemplate", typeof(RewardPlate)), (typeof(IapOffersCreator), "DiscountItemTemplate", typeof(IapOfferPlate)),
			(typeof(EventDescriptionPanel), "OpsProgressPrefab", typeof(LiveOperationProgressItem)), (typeof(EventRewardsPanel), "OpsProgressPrefab", typeof(LiveOperationProgressItem)),
			(typeof(EventRewardsPanel), "LiveEventRewardItem", typeof(OperationRewardItem)), (typeof(Leaderboard), "LeaderboardItemPrefab", typeof(LeaderboardItem)),
			(typeof(News), "NewsItemPrefab", typeof(NewsItem)), (typeof(CampaignMenu), "CampaignItemPrefab", typeof(CampaignItem)),
			(typeof(RaidProgressPanel), "CampaignItemPrefab", typeof(CampaignItem)), (typeof(StatContainer), "StatInfoPrefab", typeof(CardInfoStatComponent)),
		};

		/// <summary>
		/// Gives every listed prefab field under ui a prefab. BuildLobby calls it after the whole
		/// UI exists so that every owner is found.
		/// </summary>
		static void WirePrefabs(Transform ui)
		{
			// The true argument includes inactive objects, which matters because most panels here
			// are created inactive through Off.
			foreach (var c in ui.GetComponentsInChildren<MonoBehaviour>(true))
				foreach (var (owner, field, part) in PrefabFields.Where(f => f.owner.IsInstanceOfType(c)))
					owner.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(c, Prefab(part.Name, part));
		}

		/// <summary>A prefab (outside every scene) that the code instantiates: kept in FrameLoop.Assets under "Lobby/name".</summary>
		public static GameObject Prefab(string name, params Type[] components)
		{
			// Only the first registration of a name counts: a later call with the same name but
			// other components gets the first object, and names registered in Register keep their
			// own builders.
			if (!FrameLoop.Assets.ContainsKey("Lobby/" + name))
				FrameLoop.Assets["Lobby/" + name] = () => Animations.Wire(Add(null, name, components.Prepend(typeof(RectTransform)).ToArray()));
			// Every call, first or not, returns whatever loading this path gives.
			return Resources.Load<GameObject>("Lobby/" + name);
		}

		/// <summary>A scroll view under the owner with its content; returns the grid in the content that the owner's items go in.</summary>
		static Transform ScrollGrid(Component owner, out ScrollRect scroll)
		{
			// The ScrollRect scrolls whatever its content field points at, so the content is
			// created and assigned before the grid goes into it.
			scroll = Child<ScrollRect>(owner, "Scroll");
			scroll.content = (RectTransform)Add(scroll.transform, "Content").transform;
			return Add(scroll.content, "Grid").transform;
		}

		/// <summary>The army panel's battle deck slots (a slot's index is its place among its siblings).</summary>
		static System.Collections.Generic.List<CardSelectionSlot> DeckSlots(CardCollectionMenu army, string name, int count)
		{
			// All slots share one parent, so a slot's sibling index equals its place in the
			// returned list.
			var parent = Add(army.transform, name).transform;
			// Slots are created in order 0 to count-1; creating them in another order would change
			// their indices.
			return Enumerable.Range(0, count).Select(i => Child<CardSelectionSlot>(parent, "Slot" + i)).ToList();
		}

		static void BuildLoader()
		{
			// The Loader and the shared managers carry DontDestroyOnLoad; BuildLobby relies on one
			// of them, SpriteManager.Instance, still being there.
			Add(null, "Loader", typeof(DontDestroyOnLoad), typeof(global::Loader));
			// One object holds all these managers, so each can reach the others through the same
			// GameObject.
			Add(null, "Managers", typeof(DontDestroyOnLoad), typeof(NetworkRequestManager), typeof(global::Managers),
				typeof(NG.MatchMaker), typeof(NG.GameServer), typeof(SpriteManager), typeof(StaminaManager), typeof(LiveEventManager),
				typeof(EventManager), typeof(CompanyChestManager), typeof(SupportManager), typeof(WeaponModule.WeaponManager), typeof(NG.NGRoomConnector));
			// These managers each get their own root object; Program finds ProfileManager and
			// TutorialManager by type with FindObjectOfType.
			Add(null, "ProfileManager", typeof(ProfileManager));
			Add(null, "TutorialManager", typeof(TutorialManager));
			Add(null, "PurchaseManager", typeof(PurchaseManager));
			Add(null, "NotificationManager", typeof(NotificationManager));
			Add(null, "SocialManager", typeof(SocialManager));
			Add(null, "AudioManager", typeof(DontDestroyOnLoad), typeof(AudioManager));
		}

		static void BuildLobby()
		{
			// Created on every Lobby build, including reloads after a match, since it comes before
			// the early return below.
			var nm = Add(null, "NetworkManager", typeof(DontDestroyOnLoad), typeof(NGNetworkManager), typeof(NetworkLobbyHook)).GetComponent<NGNetworkManager>();
			nm.lobbyScene = Lobby;
			// The play scenes are every registered scene except the splash, loader and lobby,
			// taken in the dictionary's key order.
			nm.scenes = FrameLoop.Scenes.Keys.Where(s => s != Splash && s != First && s != Lobby).ToList();
			// Depends on Register having added the "LobbyPlayer" asset.
			nm.lobbyPlayerPrefab = Resources.Load<GameObject>("LobbyPlayer").GetComponent<LobbyPlayer>();
			// Squad exists only if the battle registration added it; otherwise playerPrefab stays
			// as it was.
			if (FrameLoop.Assets.ContainsKey("Squad"))
				nm.playerPrefab = Resources.Load<GameObject>("Squad");

			// The UI lives on across the battle scenes (MatchManager and BattleHUD use GUIManager.instance),
			// so a Lobby reloaded after a match keeps the first one; what the new Lobby's GUIManager.Start would do
			// (open the main menu) is done here unless the leaving handler already chose a panel (SimpleBackClbk).
			if (GUIManager.instance != null)
			{
				// Only a UI still on the in-game panel is moved to the main menu; any other panel
				// chosen on leaving the match is kept.
				if (GUIManager.CurrentPanel == GUIManager.Panel.InGame)
					GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
				// Stops here so no second GUIManager or panel set is built; on a reload the
				// network manager above is the only new object.
				return;
			}
			// The one canvas that holds every panel and dialog below; GUIManager sits on the same
			// object.
			var ui = Add(null, "UI", typeof(DontDestroyOnLoad), typeof(Canvas), typeof(GUIManager)).transform;
			var gm = ui.GetComponent<GUIManager>();
			gm.UICanvas = ui.GetComponent<Canvas>();
			// The lobby camera is a child of the canvas, so it lives and persists with the UI.
			gm.lobbyCamera = Child<Camera>(ui, "LobbyCamera");
			var managers = Add(ui, "LobbyManagers", typeof(IapOfferManager), typeof(DailyRewardManager), typeof(FreeChestManager), typeof(BucketManager));
			// Activated by the main menu's daily rewards button, whose listener is added further
			// down.
			var dailyRewards = Off(managers.transform, "DailyRewards", typeof(DailyRewardCreator)).GetComponent<DailyRewardCreator>();   // the day list: the main menu's button opens it
			var dailyScroll = Child<ScrollRect>(dailyRewards, "Scroll");
			// The scroll's content and DailyRewardCreator.ContentPanel are the same object, so
			// rewards placed there scroll.
			dailyScroll.content = (RectTransform)(dailyRewards.ContentPanel = Add(dailyScroll.transform, "Content")).transform;
			var dailyChest = Child<DailyChestButton>(managers.transform, "DailyChestButton");
			dailyChest.selectChest = 3;   // the daily chest's place in ChestVisualObjects.Chests
			// The daily reward manager gets the chest button's GameObject, not the component.
			managers.GetComponent<DailyRewardManager>().DailyChestButton = dailyChest.gameObject;
			Off(managers.transform, "ConfirmPurchase", typeof(ConfirmPurchaseDialog));
			Add(ui, "ColorManager", typeof(ColorManager));
			Add(ui, "TutorialHelper", typeof(UITutorialHelper));
			var chests = Child<ChestVisualObjects>(ui, "ChestVisuals");
			// Names are created in this order, so index 3 is "Daily", matching selectChest above.
			// The Animator added here stays on the chest object; Animations.Wire later gives
			// ChestAnimator the animator of a new "Model" child.
			chests.Chests = new[] { "Free", "Normal", "Premium", "Daily", "Company", "Chest5" }.Select(n => Child<ChestItem>(chests, n, typeof(Animator))).ToList();   // Chest5: the raid's

			// Panels: GUIManager shows one root at a time (its Start opens the main menu).
			gm.mainMenuPanel = Off(ui, "MainMenu", typeof(LobbyMainMenu));
			// The main menu component sits on the panel root GUIManager shows and hides.
			var mainMenu = gm.mainMenuPanel.GetComponent<LobbyMainMenu>();
			Add(mainMenu.transform, "Insignia", typeof(InsigniaSprite), typeof(Button));
			mainMenu.NameYourselfLayer = Off(mainMenu.transform, "NameYourself");   // the tutorial's name step: the label is the field's text
			mainMenu.TutorialInputField = Child<TMP_InputField>(mainMenu.NameYourselfLayer.transform, "NameInput");
			// The input field's text component and TutorialPlayerNameLabel are one object, so the
			// label always shows what is typed.
			mainMenu.TutorialInputField.textComponent = mainMenu.TutorialPlayerNameLabel = Child<TextMeshProUGUI>(mainMenu.TutorialInputField, "Text");
			var settings = Child<SelleTroHelper>(mainMenu.transform, "_SettingsWindow");   // found by name (SocialManager)
			// The settings panel starts hidden under the settings helper.
			settings.settingsWindows = Off(settings.transform, "Settings", typeof(SettingsPanel));
			// The settings panel's Google Play Games button is a plain child with its button
			// component.
			settings.settingsWindows.GetComponent<SettingsPanel>().buttonGooglePlayGames = Add(settings.settingsWindows.transform, "GooglePlayGames", typeof(GooglePlayGamesButton));
			settings.loginFailedLabel = Off(settings.transform, "LoginFailed", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
			settings.loading = Off(settings.transform, "Loading");   // the loading icon, hidden until a request is sent
			gm.armyPanel = Off(ui, "Army", typeof(CardCollectionMenu));
			// The army panel's own scroll view; its content is assigned before CardCollectionMenu
			// reads MenuScrollRect.
			var scroll = Child<ScrollRect>(gm.armyPanel.transform, "Scroll");
			scroll.content = (RectTransform)Add(scroll.transform, "Content").transform;
			var army = gm.armyPanel.GetComponent<CardCollectionMenu>();
			army.MenuScrollRect = scroll;
			// The deck sizes come from GameConfig, so changing those counts changes how many slots
			// are built.
			army.UnitCardSelectionSlots = DeckSlots(army, "UnitSlots", GameConfig.CardAmountNeeded);
			army.CommandCardSelectionSlots = DeckSlots(army, "CommandSlots", GameConfig.CommandAmountNeeded);
			// The drag and drop root for the army panel's card drags lives under the panel.
			Add(gm.armyPanel.transform, "DragDropRoot", typeof(DragDropRoot));
			var sell = Off(gm.armyPanel.transform, "SellAllDuplicates", typeof(SellAllDuplicates)).GetComponent<SellAllDuplicates>();   // its popup, which hides after a sale
			// The earnings panel is a sibling of the popup under the army panel, not a child of
			// it.
			sell.DuplicateRewardPanel = Off(gm.armyPanel.transform, "Earnings", typeof(DuplicateEarnings)).GetComponent<DuplicateEarnings>();
			// The particle effect with its attractor is an inactive child of the popup.
			Off(sell.transform, "Vfx", typeof(ParticleSystem), typeof(CompanyModule.Particle.ParticleAttractor));
			var close = Child<Button>(sell.DuplicateRewardPanel, "Close");   // back to the army panel, with the effects of the materials earned
			// Both listeners run on each click, Close first and CloseThis second, in the order
			// they were added.
			close.onClick.AddListener(sell.DuplicateRewardPanel.Close);
			close.onClick.AddListener(sell.DuplicateRewardPanel.CloseThis);
			sell.IntelVFX = Off(gm.armyPanel.transform, "IntelVFX", typeof(ParticleSystem));
			sell.MunitionVFX = Off(gm.armyPanel.transform, "MunitionVFX", typeof(ParticleSystem));
			sell.BluePrintsVFX = Off(gm.armyPanel.transform, "BluePrintsVFX", typeof(ParticleSystem));
			var sellAllButton = Add(gm.armyPanel.transform, "SellAllDuplicatesButton", typeof(Button)).GetComponent<Button>();
			// The popup is activated before OnClick runs, since that listener is added second.
			sellAllButton.onClick.AddListener(() => sell.gameObject.SetActive(true));
			sellAllButton.onClick.AddListener(sell.OnClick);
			var sellMenu = Off(ui, "CardSell", typeof(CardSellMenu)).GetComponent<CardSellMenu>();   // selling chosen cards: the army panel's button opens it
			sellMenu.MenuScrollRect = Child<ScrollRect>(sellMenu, "Scroll");
			// The scroll's content and CardSellMenu.Content are the same RectTransform, and the
			// card grids go inside it.
			sellMenu.MenuScrollRect.content = sellMenu.Content = (RectTransform)Add(sellMenu.MenuScrollRect.transform, "Content").transform;
			sellMenu.DynamicContentDivider = (RectTransform)Add(sellMenu.Content, "Cards").transform;
			// Both grids sit under DynamicContentDivider, units first, then commands.
			sellMenu.UnitCardsGrid = Child<GridLayoutGroup>(sellMenu.DynamicContentDivider, "Units");
			sellMenu.CommandCardsGrid = Child<GridLayoutGroup>(sellMenu.DynamicContentDivider, "Commands");
			var sellChosen = Child<Button>(sellMenu, "Sell");
			// The sell button goes through ConfirmFirst rather than selling directly.
			sellChosen.onClick.AddListener(sellMenu.ConfirmFirst);
			sellMenu.Amount = Child<TextMeshProUGUI>(sellChosen, "Amount");   // the sell button's count
			sellMenu.ConfirmPanel = Off(sellMenu.transform, "Confirm");
			// The army panel's "SellCards" button only activates the sell menu; it does not go
			// through GUIManager.
			Child<Button>(gm.armyPanel.transform, "SellCards").onClick.AddListener(() => sellMenu.gameObject.SetActive(true));
			var officersButton = Child<ChangeMenuButton>(army, "Officers", typeof(Button));   // opens the officer menu
			// HQPanel is the officer menu built below as gm.hqPanel.
			officersButton.ChangeToPanel = GUIManager.Panel.HQPanel;
			army.OfficerMenuButton = officersButton.GetComponent<Button>();
			// The click is wired by hand to ChangeMenuButtonClicked; the ChangeMenuButton only
			// supplies the target panel.
			army.OfficerMenuButton.onClick.AddListener(officersButton.ChangeMenuButtonClicked);
			gm.shopPanel = Off(ui, "Shop", typeof(IAPPanel));
			var shop = gm.shopPanel.GetComponent<IAPPanel>();
			shop.scrollArea = Child<ScrollRect>(shop, "Scroll");
			shop.scrollArea.content = (RectTransform)Add(shop.scrollArea.transform, "Content").transform;
			(shop.goldPanel, shop.silverKeyPanel, shop.goldKeyPanel, shop.energyPanel) = (Add(shop.scrollArea.content, "Gold"), Add(shop.scrollArea.content, "SilverKeys"), Add(shop.scrollArea.content, "GoldKeys"), Add(shop.scrollArea.content, "Fuel"));
			var offers = Child<IapOffersCreator>(gm.shopPanel.transform, "Offers");
			// The promotion and special offer items each hold the panel and its timer on one
			// object.
			offers.PromotionItem = Child<IapSpecialOfferPanel>(offers, "Promotion", typeof(IapSpecialOfferTimer));
			offers.SpecialOfferItem = Child<IapSpecialOfferPanel>(offers, "SpecialOffer", typeof(IapSpecialOfferTimer));
			// The chest menu and the unlock sequence sit on the same panel root.
			gm.chestPanel = Off(ui, "Chests", typeof(ChestMenu), typeof(ChestUnlockSequence));
			var unlock = gm.chestPanel.GetComponent<ChestUnlockSequence>();
			unlock.UnitCollectItem = Child<CardCollectionItem>(unlock, "UnitCollect");
			unlock.CommandCollectItem = Child<CardCollectionItem>(unlock, "CommandCollect");
			unlock.ResourceItem = Child<CardCollectionItem>(unlock, "ResourceCollect");
			// The three summary fields share one prefab, so unit, command and resource summaries
			// are copies of the same object.
			unlock.m_UnitCardSummaryItem = unlock.m_CommandCardSummaryItem = unlock.m_ResourceCardSummaryItem = Prefab("SummaryCard", typeof(CardCollectionItem), typeof(Animator));
			Add(gm.chestPanel.transform, "AvailableChests", typeof(FreeChestIndicator));
			Add(gm.chestPanel.transform, "Scroll", typeof(ChestScroll), typeof(ScrollDragHandler));
			Add(gm.chestPanel.transform, "Tutorial", typeof(TutorialUIChestMenu));
			gm.leaderboardPanel = Off(ui, "Leaderboard", typeof(Leaderboard));
			var leaderboard = gm.leaderboardPanel.GetComponent<Leaderboard>();
			// The two leaderboard buttons are children of the leaderboard panel.
			leaderboard._playersListButton = Child<LeaderboardButton>(leaderboard, "Players");
			leaderboard._companiesListButton = Child<LeaderboardButton>(leaderboard, "Companies");
			gm.campaignMenuPanel = Off(ui, "Campaign", typeof(CampaignMenu));
			var campaign = gm.campaignMenuPanel.GetComponent<CampaignMenu>();
			// ScrollGrid also hands back the ScrollRect through the out argument, filling
			// campaign.ScrollView in the same call.
			campaign.m_CampaignGrid = ScrollGrid(campaign, out campaign.ScrollView);
			// The ranked and match lobby panels are empty inactive roots with no components of
			// their own.
			gm.rankedMenuPanel = Off(ui, "Ranked");
			gm.lobbyPanel = Off(ui, "MatchLobby");
			// Victory, defeat and draw are three separate screens that each hold their own
			// ResultsScreen.
			gm.victoryScreen = Off(ui, "Victory", typeof(ResultsScreen));
			gm.defeatScreen = Off(ui, "Defeat", typeof(ResultsScreen));
			gm.drawScreen = Off(ui, "Draw", typeof(ResultsScreen));
			gm._errorPanel = Off(ui, "Error", typeof(BaseWindow));   // its back button returns to the panel it covers
			Add(gm._errorPanel.transform, "Text", typeof(TextMeshProUGUI));
			// The back button calls the error window's SendBackButtonClick.
			Child<Button>(gm._errorPanel.transform, "Back").onClick.AddListener(gm._errorPanel.GetComponent<BaseWindow>().SendBackButtonClick);
			gm.cardInfoUpgradePanel = Off(ui, "CardInfoUpgrade", typeof(CardInfoUpgrade));
			var upgrade = gm.cardInfoUpgradePanel.GetComponent<CardInfoUpgrade>();   // the result's stat rows
			// Six rows, each made of a name, current value and gain label; the array order follows
			// the row names Stat0 to Stat5.
			upgrade.upgradedStatLabels = Enumerable.Range(0, 6).Select(i => Add(upgrade.transform, "Stat" + i).transform).Select(row => new CardInfoUpgrade.UpgradedStatLabel
				{ statNameLabel = Child<TextMeshProUGUI>(row, "Name"), currentStatLabel = Child<TextMeshProUGUI>(row, "Value"), newStatLabel = Child<TextMeshProUGUI>(row, "Gain") }).ToArray();
			gm.cardStatsPanel = Off(ui, "CardStats", typeof(CardStatsPanel));
			var stats = gm.cardStatsPanel.GetComponent<CardStatsPanel>();
			// The enabled and disabled upgrade buttons are separate children, each with its own
			// UpgradeCardButton.
			stats.enabledUpgrade = Child<UpgradeCardButton>(stats, "Upgrade");
			stats.disabledUpgrade = Child<UpgradeCardButton>(stats, "UpgradeDisabled");
			var sellOne = Off(stats.transform, "SellConfirmation", typeof(CardSellConfirmation)).GetComponent<CardSellConfirmation>();
			// The same Yes and No buttons are set on both CardSellConfirmation and CardStatsPanel,
			// so either can listen to them.
			sellOne.ConfirmationYesButton = stats.ConfirmationYesButton = Child<Button>(sellOne, "Yes");
			sellOne.ConfirmationNoButton = stats.ConfirmationNoButton = Child<Button>(sellOne, "No");
			gm.hqPanel = Off(ui, "HQ", typeof(OfficerMenuPanel));   // the officer menu: a scrolled row of officers and a bullet each
			var officerMenu = gm.hqPanel.GetComponent<OfficerMenuPanel>();
			var officerScroll = Child<ScrollRect>(officerMenu, "Scroll");
			var officerSnap = Child<OfficerDragSnap>(officerScroll, "Content");
			officerSnap.MenuScrollRect = officerScroll;
			// One object is the scroll content, the snap's DynamicContentDivider and the holder of
			// OfficerDragSnap itself.
			officerScroll.content = officerSnap.DynamicContentDivider = (RectTransform)officerSnap.transform;
			// Officers and bullets are both built from this array, so bullet i belongs to officer
			// i.
			var officerTypes = new[] { Officer.OfficerType.JACK_MAVERICK, Officer.OfficerType.TINCAN, Officer.OfficerType.KRUGER };
			officerMenu.OfficerList = officerTypes.Select(t =>
			{
				var officer = Child<OfficerVisualItem>(officerSnap, t.ToString());
				officer.OfficerType = t;
				// Three card slots per officer, named Slot0 to Slot2 in order.
				officer.GridSlots = Enumerable.Range(0, 3).Select(i => Add(officer.transform, "Slot" + i)).ToList();   // the officer's own cards
				return officer;
			}).ToList();
			officerSnap.bullets = officerTypes.Select(t => Child<OfficerPanelBullet>(officerMenu, "Bullet" + t)).ToList();
			gm.officerInfoPanel = Off(ui, "OfficerInfo", typeof(OfficerInfoPanel));
			gm.insigniaPanel = Off(ui, "Insignia", typeof(RankList));   // the rank shield's list of ranks
			var ranks = gm.insigniaPanel.GetComponent<RankList>();
			ranks.scrollView = Child<ScrollRect>(ranks, "Scroll");
			// The vertical layout object doubles as the scroll's content, so the rank rows it lays
			// out also scroll.
			ranks.gridContent = Child<VerticalLayoutGroup>(ranks.scrollView, "Content");
			ranks.scrollView.content = (RectTransform)ranks.gridContent.transform;
			// Loads the "Lobby/RankDivider" asset registered in Register.
			ranks.dividerPrefab = Resources.Load<GameObject>("Lobby/RankDivider");
			// SpriteManager.Instance must already exist here, which holds only because the Loader
			// scene built the Managers object first.
			SpriteManager.Instance.insigniaPrefab = Prefab("InsigniaSprite", typeof(InsigniaSprite)).GetComponent<InsigniaSprite>();   // (the Loader's manager) the ranks' insignias
			gm.PlayerProfilePanel = Off(ui, "PlayerProfile", typeof(PlayerProfilePanel));
			Add(gm.PlayerProfilePanel.transform, "Back", typeof(BackButton));
			// PlayerInfo and PlayerRank share one object.
			var playerInfo = Child<PlayerInfo>(gm.PlayerProfilePanel.transform, "Info", typeof(PlayerRank));
			var rename = Child<ChangeNameButton>(gm.PlayerProfilePanel.transform, "Name");
			// PlayerInfo and ChangeNameButton hold the same input field.
			playerInfo.InputField = rename.Input = Child<TMP_InputField>(playerInfo, "NameField");   // the name shown is the one edited
			rename.Input.interactable = false;   // editable only through the name button
			Add(ui, "EventSystem", typeof(UnityEngine.EventSystems.EventSystem));   // selects the field being edited
			gm.levelUpPanel = Off(ui, "LevelUp", typeof(LevelupMenu));
			// The continue button is a child of the level-up panel.
			Add(gm.levelUpPanel.transform, "Continue", typeof(LevelUpMenuChangeMenuButton));
			var levelUp = gm.levelUpPanel.GetComponent<LevelupMenu>();
			// One stat holder per value of StatType, named after it and told its type.
			levelUp.m_StatHolderList = Enum.GetValues(typeof(LevelupStatHolder.StatType)).Cast<LevelupStatHolder.StatType>()
				.Select(t => { var row = Child<LevelupStatHolder>(levelUp, t.ToString()); row.m_StatType = t; return row; }).ToList();
			gm.promotionDemotionPanel = Off(ui, "PromotionDemotion", typeof(RankPromoteDemote));
			gm.achievementListPanel = Off(ui, "Achievements", typeof(AchievementList));
			var achievements = gm.achievementListPanel.GetComponent<AchievementList>();
			achievements.grid = (RectTransform)Add(achievements.transform, "Grid").transform;
			var detail = Off(achievements.transform, "Detail", typeof(AchievementInfo)).GetComponent<AchievementInfo>();   // an item's steps and show-off
			// The list opens its detail popup through DescPopObj, which is the AchievementInfo
			// object itself.
			achievements.DescPopObj = detail.gameObject;
			detail.scrollArea = Child<ScrollRect>(detail, "Medals");
			detail.itemListObject = Child<HorizontalLayoutGroup>(detail.scrollArea, "Content");
			// The medal row is both the detail's list object and its scroll content.
			detail.scrollArea.content = (RectTransform)detail.itemListObject.transform;
			var achievementsMenuButton = Child<ChangeMenuButton>(mainMenu, "Achievements", typeof(Button));   // the main menu's achievements button
			achievementsMenuButton.ChangeToPanel = GUIManager.Panel.AchievementListPanel;
			mainMenu.AchievementsMenuButton = achievementsMenuButton.GetComponent<Button>();
			// Wired like the officers button: the click calls ChangeMenuButtonClicked and
			// ChangeToPanel supplies AchievementListPanel.
			mainMenu.AchievementsMenuButton.onClick.AddListener(achievementsMenuButton.ChangeMenuButtonClicked);
			gm.achievementReceivedPanel = Off(ui, "AchievementEarned", typeof(AchievementEarnedPanel));
			Add(gm.achievementReceivedPanel.transform, "Medal", typeof(AchievementMedal));
			gm.OperationsPanel = Off(ui, "Operations", typeof(DailyOperationList));
			var operations = gm.OperationsPanel.GetComponent<DailyOperationList>();
			// Exactly three operation items, Item0 to Item2 in array order.
			operations.operationItems = Enumerable.Range(0, 3).Select(i => Child<DailyOperationListItem>(operations, "Item" + i)).ToArray();
			gm.dailyOperationCompleted = Off(ui, "OperationCompleted", typeof(DailyOperationCompleted), typeof(Animator));
			gm.newsPanel = Off(ui, "News", typeof(News));
			var news = gm.newsPanel.GetComponent<News>();
			news.FeaturedArticleContainer = Add(news.transform, "Featured", typeof(Button));
			// The tab's button field is set by hand to the Button on its own object.
			news.newsButton = Child<NewsButton>(news, "NewsTab", typeof(Button), typeof(Image));   // a tab shows its state in its button's image
			news.newsButton.button = news.newsButton.GetComponent<Button>();
			news.inboxButton = Child<InboxButton>(news, "InboxTab", typeof(Button), typeof(Image));
			news.inboxButton.button = news.inboxButton.GetComponent<Button>();
			mainMenu.DailyRewardsButton = Add(mainMenu.transform, "DailyRewards", typeof(Button), typeof(Outline)).GetComponent<Button>();
			// The button only activates the reward list; DailyRewardManager also gets its object
			// as RewardListButton below.
			mainMenu.DailyRewardsButton.onClick.AddListener(() => dailyRewards.gameObject.SetActive(true));
			managers.GetComponent<DailyRewardManager>().RewardListButton = mainMenu.DailyRewardsButton.gameObject;
			var newsMenuButton = Child<ChangeMenuButton>(mainMenu, "News", typeof(Button));   // the main menu's news button
			// Same wiring as the achievements button, with NewsPanel as the target.
			newsMenuButton.ChangeToPanel = GUIManager.Panel.NewsPanel;
			mainMenu.NewsButton = newsMenuButton.GetComponent<Button>();
			mainMenu.NewsButton.onClick.AddListener(newsMenuButton.ChangeMenuButtonClicked);
			// The live event windows stay hidden under an active holder, which also holds their
			// opening buttons.
			var liveEvents = Add(mainMenu.transform, "LiveEvents").transform;   // the weekend event's windows, each opened by its button
			var weekend = Off(liveEvents, "WeekendChallenges", typeof(WeekendChallengesList)).GetComponent<WeekendChallengesList>();
			// Exactly three challenge items, Item0 to Item2.
			weekend.weekendChallengeItems = Enumerable.Range(0, 3).Select(i => Child<LiveOperationProgressItem>(weekend, "Item" + i)).ToArray();
			var description = Off(liveEvents, "EventDescription", typeof(EventDescriptionPanel)).GetComponent<EventDescriptionPanel>();
			description.SubItemParent = Add(description.transform, "Challenges").transform;
			description.EventImage = Add(description.transform, "Image", typeof(Image), typeof(ImageFromURL));
			// The rewards label is placed inside the challenge list's parent, not beside it.
			var rewards = Off(liveEvents, "EventRewards", typeof(EventRewardsPanel)).GetComponent<EventRewardsPanel>();
			rewards.SubItemParent = Add(rewards.transform, "Challenges").transform;
			rewards.RewardReceiveLabel = Add(rewards.SubItemParent, "RewardsLabel", typeof(TextMeshProUGUI));
			// A component's name is its GameObject's name, so the buttons become
			// "WeekendChallengesButton", "EventDescriptionButton" and "EventRewardsButton".
			foreach (var window in new Component[] { weekend, description, rewards })
				Add(liveEvents, window.name + "Button", typeof(Button)).GetComponent<Button>().onClick.AddListener(() => window.gameObject.SetActive(true));
			gm.rateGamePanel = Off(ui, "RateGame", typeof(RateMePanel));
			gm.OutOfFuelPanel = Off(ui, "OutOfFuel", typeof(OutOfFuelPanel));
			// The company holder stays active while each company panel under it is created
			// inactive.
			var company = Add(ui, "Company", typeof(CompanyMenu)).transform;
			gm._companyInfoPanel = Off(company, "CompanyInfo", typeof(CompanyInfoPanel));
			Add(gm._companyInfoPanel.transform, "ChestProgress", typeof(CompanyChestProgressPanel));
			// The member list, join and leave buttons are set on the info panel's own fields.
			gm._companyInfoPanel.GetComponent<CompanyInfoPanel>()._list = Add(gm._companyInfoPanel.transform, "List", typeof(GridLayoutGroup));
			gm._companyInfoPanel.GetComponent<CompanyInfoPanel>()._joinButton = Add(gm._companyInfoPanel.transform, "Join", typeof(Button), typeof(CompanyJoinButton));
			gm._companyInfoPanel.GetComponent<CompanyInfoPanel>()._leaveButton = Add(gm._companyInfoPanel.transform, "Leave", typeof(Button), typeof(CompanyLeaveButton));
			var filter = Child<CompanyInfoPanelFilter>(gm._companyInfoPanel.transform, "Filter");
			filter._rankFilterButton = Child<FilterButton>(filter, "Rank");
			filter._chestFilterButton = Child<FilterButton>(filter, "Chest");
			filter._donationFilterButton = Child<FilterButton>(filter, "Donation");
			gm._companySearchPanel = Off(company, "CompanySearch", typeof(CompanySearchPanel));
			var searchButton = Child<SearchCompanyButton>(gm._companySearchPanel.transform, "Search", typeof(Button));
			var searchField = Child<TMP_InputField>(gm._companySearchPanel.transform, "SearchField");
			// The search field's text component is the object SearchCompanyButton reads as _input,
			// so the button sees what is typed.
			searchField.textComponent = searchButton._input = Child<TextMeshProUGUI>(searchField, "Text");
			gm._companyCreatePanel = Off(company, "CompanyCreate", typeof(CreateCompanyPanel));
			var create = gm._companyCreatePanel.GetComponent<CreateCompanyPanel>();
			create._createButton = Add(create.transform, "Create", typeof(Button));
			create._updateButton = Add(create.transform, "Update", typeof(Button));
			// Created under the company holder rather than inside the create panel, so it is a
			// sibling that can replace it.
			create._badgeSelectionPanel = Off(company, "BadgeSelection", typeof(SelectBadgePanel));   // shown in the create panel's place
			create.CompanyName = Child<TMP_InputField>(create, "Name");
			// The name field's text component is also _companyNameTarget.
			create.CompanyName.textComponent = create._companyNameTarget = Child<TextMeshProUGUI>(create.CompanyName, "Text");
			// Every edit of the name calls OnNameChange.
			create.CompanyName.onValueChanged.AddListener(delegate { create.OnNameChange(); });
			create._badgeSprite = Child<Image>(create, "Badge", typeof(Button), typeof(SelectCompanyBadge));
			// A sprite object is created so that the badge name set below has something to sit on.
			create._badgeSprite.sprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
			create._badgeSprite.sprite.name = "Badge_01";   // the badge shown until one is picked
			Add(create.transform, "Type", typeof(Button), typeof(ChangeCompanyType));
			Add(create.transform, "MedalsUp", typeof(Button), typeof(IncreaseRequiredMedals));
			Add(create.transform, "MedalsDown", typeof(Button), typeof(DecreaseRequiredMedals));
			// The chat panel and ChatView share one object; WirePrefabs later fills ChatView's
			// three item prefabs.
			gm._companyChatPanel = Off(company, "CompanyChat", typeof(CompanyChatPanel), typeof(ChatModule.ChatView));
			Add(gm._companyChatPanel.transform, "ChatInput", typeof(CompanyChatInput));
			var chatPanel = gm._companyChatPanel.GetComponent<CompanyChatPanel>();
			chatPanel._chatBottomBar = Add(chatPanel.transform, "BottomBar");
			var donation = Child<DonationTimer>(chatPanel._chatBottomBar.transform, "DonationTimer", typeof(Button));   // the request button
			donation.ButtonLabel = Add(donation.transform, "Label", typeof(Image));
			var requestCard = Off(gm._companyChatPanel.transform, "RequestCard", typeof(RequestCardPanel)).GetComponent<RequestCardPanel>();
			// The card grid is the parent for the request items, which are copies of the prefab
			// made below.
			requestCard.CardGrid = Add(requestCard.transform, "Cards", typeof(GridLayoutGroup)).transform;   // the player's cards, one item each
			requestCard.RequestCardItem = Prefab("RequestDonationCard", typeof(CardCollectionItem), typeof(RequestDonationCard));
			// The request button only activates the request panel.
			donation.GetComponent<Button>().onClick.AddListener(() => requestCard.gameObject.SetActive(true));
			var friendly = Off(gm._companyChatPanel.transform, "CreateFriendlyBattle", typeof(CreateFriendlyBattlePanel));
			// The challenge button sits on the chat's bottom bar and activates the friendly battle
			// panel.
			Add(chatPanel._chatBottomBar.transform, "Challenge", typeof(Button)).GetComponent<Button>().onClick.AddListener(() => friendly.SetActive(true));
			Add(gm._companyChatPanel.transform, "Filter", typeof(Button), typeof(CompanyChatFilterButton));
			var received = Child<MaterialsReceivedPanel>(gm._companyChatPanel.transform, "MaterialsReceived");
			// The donors label is a child of the materials panel.
			received.SoldLabel = Add(received.transform, "Donors", typeof(TextMeshProUGUI));
			gm._companyFriendsPanel = Off(company, "CompanyFriends", typeof(FriendsPanel));
			gm.companySubMenu = Off(company, "CompanyMenuBar", typeof(CompanyMenuBar));
			var bar = gm.companySubMenu.GetComponent<CompanyMenuBar>();   // the tabs; the info tab opens the player's own company
			bar._tabs = new[] { GUIManager.Panel.CompanyInfoPanel, GUIManager.Panel.CompanySearchPanel, GUIManager.Panel.CompanyCreatePanel,
				GUIManager.Panel.CompanyChatPanel, GUIManager.Panel.CompanyFriendsPanel }.Select(p =>
			{
				// The info tab gets CheckCompanyInfoButton instead of ChangeMenuButton, so the
				// check below finds no ChangeMenuButton on it and sets no panel.
				var tab = Child<CompanyBottomMenuButton>(bar, p.ToString(), typeof(Button), p == GUIManager.Panel.CompanyInfoPanel ? typeof(CheckCompanyInfoButton) : typeof(ChangeMenuButton));
				if (tab.GetComponent<ChangeMenuButton>() is ChangeMenuButton change)
					change.ChangeToPanel = p;
				// Each tab records both the panel it stands for and its button.
				return new CompanyMenuBar.Tab { panel = p, button = tab };
			}).ToArray();
			gm.raidEntryPanel = Off(ui, "RaidEntry", typeof(RaidEntryPanel));
			gm.raidProgressPanel = Off(ui, "RaidProgress", typeof(RaidProgressPanel));
			var raid = gm.raidProgressPanel.GetComponent<RaidProgressPanel>();
			// Same scroll and grid layout as the campaign menu, with the out argument filling
			// raid.ScrollView.
			raid.m_CampaignGrid = ScrollGrid(raid, out raid.ScrollView);
			raid.attackButton = Child<Button>(raid, "Attack", typeof(Image));
			gm.raidBoughtPanel = Off(ui, "RaidBought", typeof(RaidBoughtPanel));
			// Animations.Wire at the end gives this panel, the results panel, the achievement
			// panel, the raid panel and the upgrade panel their animators.
			gm.liveEventReceivedPanel = Off(ui, "LiveEventComplete", typeof(LiveEventCompletePanel));
			gm.BattleResultsPanel = Off(ui, "BattleResults", typeof(BattleResultsPanel));

			// Menus: the bottom menu's items open the panels.
			gm.topMenu = Add(ui, "TopMenu", typeof(TopMenu));
			gm.bottomMenu = Add(ui, "BottomMenu", typeof(BottomMenuPanel));
			var bottom = gm.bottomMenu.GetComponent<BottomMenuPanel>();
			bottom.MenuGrid = Add(gm.bottomMenu.transform, "MenuGrid");
			var panels = new[] { GUIManager.Panel.ShopPanel, GUIManager.Panel.ArmyPanel, GUIManager.Panel.MainMenu, GUIManager.Panel.ChestMenu, GUIManager.Panel.CompanyInfoPanel };
			// Items are made in the order of panels, so the shop is index 0 and the company item
			// index 4.
			bottom._menuItems = panels.Select(p =>
			{
				// Each item is a Button with an Animator; the company entry gets
				// CompanyBottomMenuItem, everything else BottomMenuItem.
				var item = (BottomMenuItem)Add(bottom.MenuGrid.transform, p.ToString(), typeof(Button), typeof(Animator))
					.AddComponent(p == GUIManager.Panel.CompanyInfoPanel ? typeof(CompanyBottomMenuItem) : typeof(BottomMenuItem));
				item._bottomPanel = bottom;
				item.m_MenuPanel = p;
				item.m_ErrorPanel = GUIManager.Panel.ErrorPanel;
				return item;
			}).ToArray();
			// This cast relies on CompanyInfoPanel being fifth in panels; reordering that array
			// breaks it.
			var companyItem = (CompanyBottomMenuItem)bottom._menuItems[4];
			// From the company item the player goes to the search panel or to the info panel of
			// the company.
			companyItem.m_CreatePanel = GUIManager.Panel.CompanySearchPanel;
			companyItem.m_InfoPanel = GUIManager.Panel.CompanyInfoPanel;
			// The indicator's icon and count are children of its Indicator object.
			var chatIndicator = Child<CompanyChatIndicator>(companyItem, "ChatIndicator");
			chatIndicator.Indicator = Add(chatIndicator.transform, "Indicator");
			Add(chatIndicator.Indicator.transform, "Icon");
			Add(chatIndicator.Indicator.transform, "Count", typeof(TextMeshProUGUI));
			var fuelPrompt = Off(ui, "BuyFuelPrompt", typeof(BuyFuelPromptWindow)).GetComponent<BuyFuelPromptWindow>();   // opens the shop through its bottom-menu item
			// Index 0 is the shop item, so the prompt opens the shop through the bottom menu.
			fuelPrompt.ShopBottomMenuItem = bottom._menuItems[0];
			// The campaign menu gets the prompt's GameObject, not the component.
			gm.campaignMenuPanel.GetComponent<CampaignMenu>().FuelPromptWindow = fuelPrompt.gameObject;

			// Dialogs over the panels.
			gm.dialog = Off(ui, "Dialog", typeof(GenericDialog)).GetComponent<GenericDialog>();
			// Most dialogs below are bare inactive roots with no components.
			gm.loadingScreen = Off(ui, "Loading");
			gm.connectingScreen = Off(ui, "Connecting", typeof(ConnectingDialog));
			gm.CardBuyDialog = Off(ui, "BuyCard", typeof(BuyCardPopup));
			var buy = gm.CardBuyDialog.GetComponent<BuyCardPopup>();
			buy.unitCard = Child<CardCollectionItem>(buy, "UnitCard");
			buy.commandCard = Child<CardCollectionItem>(buy, "CommandCard");
			buy.buyOneCardButton = Child<BuyCardButton>(buy, "BuyOne");
			buy.buyManyCardsButton = Child<BuyCardButton>(buy, "BuyMany");
			gm.collectDialog = Off(ui, "Collect");
			gm.eagerDialog = Off(ui, "Eager");
			gm.friendInviteDialog = Off(ui, "FriendInvite");
			gm.IAPDialog = Off(ui, "IAP");
			gm.purchaseConnectingDialog = Off(ui, "PurchaseConnecting");
			gm.purchaseResultDialog = Off(ui, "PurchaseResult");
			// The purchase result dialog gets a text child; the other plain dialogs get none.
			Add(gm.purchaseResultDialog.transform, "Text", typeof(TextMeshProUGUI));
			gm.raidRewardDialog = Off(ui, "RaidReward");
			gm.raidRewardTopDialog = Off(ui, "RaidRewardTop");
			gm.serverMessageDialog = Off(ui, "ServerMessage", typeof(ServerMessageDialog));
			gm.storyCompleteDialog = Off(ui, "StoryComplete", typeof(StoryCompleteDialog));
			gm.SwapConfirmationDialog = Off(ui, "SwapConfirmation", typeof(SwapMissionConfirmation));
			gm.bannedScreen = Off(ui, "Banned", typeof(BannedScreenScript));
			gm.newsArticle = Off(ui, "NewsArticle", typeof(NewsArticle));
			gm.npcDialogue = Off(ui, "NPCDialogue", typeof(NPCDialoguePanel));
			// Runs after every panel exists so each listed owner is found, including inactive
			// ones.
			WirePrefabs(ui);
			// Last, so the panels and chest items already exist; Wire adds the "Model" and
			// "BattleRewards" children and the animators the table names.
			Animations.Wire(ui.gameObject);
		}
	}
}
