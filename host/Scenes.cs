// The start's scenes, standing in for those made in the engine's editor: which scripts each scene the game
// loads by name holds, and the facts about its objects that the scripts' fields don't tell. Keys are
// "Script.Field" (or the prefab field's name); paths are relative to the script's object.
using System;
using System.Collections.Generic;
using Tavern.Common;
using Tavern.Graph;
using Tavern.Popup;
using Tavern.Quest;
using Tavern.Ralvaro;
using Tavern.Social;
using Tavern.Tavern;
using UnityEngine;
using UnityEngine.UI;
using WeiboKit;

namespace Host
{
    /// <summary>
    /// Static tables keyed "Script.Field", which SceneBuilder consults while it fills fields.
    /// resolve reads Counts, Parts, Colors and SceneScripts. child reads Names, Parents, Positions
    /// and Inactive. handlers and placed read Handlers and HandlerParents. A key with no entry gets
    /// the default: one element, a child named after the field directly under the script's object,
    /// active, and no extra components. An entry whose key matches no field is simply never looked
    /// up.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Called by SceneBuilder.Load only when the scene has no template yet, or when one of its
        /// template roots has been destroyed. The roots added here become the template list, and
        /// every Load then instantiates copies of them. So anything built here is shared by all
        /// later loads of that scene until SceneBuilder.Reset clears the templates.
        /// </summary>
        public static void Build(SceneBuilder b, string scene)
        {
            // Each case only places the scene's root objects and scene scripts. Their serialized
            // fields stay empty until Finish runs after the switch, so the order of Add calls
            // inside a case does not decide which instance a field links to.
            switch (scene)
            {
                // Two separate roots, each of which gets a Canvas from Root. Any type outside the
                // UnityEngine and DG namespaces is registered as the scene's script of its type. A
                // later field of type LoadingCanvas or Weibo therefore links here instead of
                // making a new object.
                case "loading":
                    b.Root("loading", typeof(LoadingCanvas));
                    b.Root("Weibo", typeof(Weibo));
                    break;
                case "tutorial":
                {
                    // Root passes both types to Add with an empty path, so both sit on the root
                    // object itself. An empty path makes At return the parent unchanged.
                    var root = b.Root("tutorial", typeof(TutorialCanvas), typeof(BackKeyGO));
                    // AudioSource is an engine type, so part adds it directly without filling it.
                    // CommonAudioSource is registered in the scripts dictionary, and it is one of
                    // the SceneScripts. So any other script's CommonAudioSource field links to
                    // this one.
                    b.Add(root, "Audio", typeof(AudioSource), typeof(CommonAudioSource));
                    // ScrollRect comes first on "Map", and part gives it a "content" child with a
                    // VerticalLayoutGroup as its scroll content. MapScroll fields whose Parents
                    // entry is "content" are filled at Finish, and At then finds this existing
                    // child rather than creating a second one.
                    b.Add(root, "Map", typeof(ScrollRect), typeof(MapScroll));
                    break;
                }
                // The tavern scene puts most of its scripts on named children of one root. Fields
                // elsewhere that point at those scripts resolve to these instances through the
                // scripts dictionary during Finish.
                case "tavern":
                {
                    var root = b.Root("tavern", typeof(TavernCanvas), typeof(BackKeyGO));
                    b.Add(root, "Audio", typeof(AudioSource), typeof(CommonAudioSource));
                    b.Add(root, "Map", typeof(ScrollRect), typeof(MapScroll));
                    // At walks "Map", then "content", then "Ghost", creating only the missing
                    // segments. Because Map's ScrollRect was added on the line before, the Ghost
                    // object lands inside the existing scroll content. The Image is added before
                    // GhostButton is registered.
                    b.Add(root, "Map/content/Ghost", typeof(Image), typeof(GhostButton));
                    // CatGO gets no engine components here. Its BlackCat, WhiteCat and
                    // FocusGameObject children come from its fields and handler entries when
                    // Finish fills it.
                    b.Add(root, "Map/content/Cats", typeof(CatGO));
                    // The Text is added first by part, on the same object as MoneyText. A Text
                    // field of MoneyText would still be resolved separately at Finish, under a
                    // child named after the field.
                    b.Add(root, "Money", typeof(Text), typeof(MoneyText));
                    b.Add(root, "Timeline", typeof(TimelineGO));
                    b.Add(root, "Menu", typeof(MenuGO));
                    // Add returns the object, so the whole Popup subtree is deactivated in the
                    // template. Instantiated copies carry that inactive state into each load.
                    b.Add(root, "Popup", typeof(PopupPanel)).SetActive(false);
                    b.Add(root, "Toast", typeof(ToastGO));
                    break;
                }
                // The quest root carries an Image and no Canvas-driven script. Its SwallowImage
                // script is what gets filled, with ChiefGO, BuddyGO and BgImage placed under
                // "ZoomTransform" per the Parents table.
                case "quest":
                {
                    // Image is an engine type, so part adds it to the root alongside the Canvas
                    // that Root added. SwallowImage and BackKeyGO are added through Add's
                    // game-script branch when their namespaces qualify.
                    var root = b.Root("quest", typeof(Image), typeof(SwallowImage), typeof(BackKeyGO));
                    b.Add(root, "Audio", typeof(AudioSource), typeof(CommonAudioSource));
                    break;
                }
                // A single root with one script. Everything else in the hearth scene, such as its
                // ResultGO with a ResultGO component, is made while that script's fields are
                // filled.
                case "hearth":
                    b.Root("hearth", typeof(HearthCanvas));
                    break;
                // Like hearth, the rival scene is one root whose objects all come from filling
                // RivalCanvas's fields.
                case "rival":
                    b.Root("rival", typeof(RivalCanvas));
                    break;
                // The movie scene is likewise one root with MovieCanvas, and its children are made
                // from its fields.
                case "movie":
                    b.Root("movie", typeof(MovieCanvas));
                    break;
                default:
                    // The throw leaves the switch before Finish runs. Because Load does not catch
                    // it, no template list is stored under the unknown name.
                    throw new ArgumentException("no scene " + scene);
            }
            // Finish fills every registered script only after all Add calls have run. This matters
            // because resolve links a Component field to the scene's script of that type. If
            // filling happened during the Adds, a field whose target script was added later would
            // get a fresh child object instead of the link.
            b.Finish();
        }

        /// <summary>
        /// Scripts a scene holds once; a field of their type links to the scene's own or stays empty.
        /// </summary>
        public static readonly HashSet<Type> SceneScripts = new HashSet<Type>
        {
            typeof(LoadingCanvas), typeof(TutorialCanvas), typeof(TavernCanvas), typeof(MapScroll), typeof(GhostButton),
            typeof(CatGO), typeof(MoneyText), typeof(TimelineGO), typeof(MenuGO), typeof(PopupPanel), typeof(ToastGO),
            typeof(SwallowImage), typeof(HearthCanvas), typeof(RivalCanvas), typeof(MovieCanvas), typeof(CommonAudioSource),
        };

        /// <summary>
        /// What a prefab or a field's object holds besides the field's own type; a string starts a child path.
        /// </summary>
        public static readonly Dictionary<string, object[]> Parts = new Dictionary<string, object[]>
        {
            { "PopupPrefab", new object[] { typeof(PopupImage), typeof(TalkerGO) } },
            { "NewHeroPrefab", new object[] { typeof(NewHeroImage), typeof(ContentSizeFitter), typeof(VerticalLayoutGroup) } },
            { "ShopPrefab", new object[] { typeof(ShopGO) } },
            { "EmoPrefab", new object[] { typeof(Image), typeof(EmoImage) } },
            { "HeroPrefab", new object[] { typeof(HeroImage), typeof(HeroIcon) } },
            { "MobPrefab", new object[] { typeof(Image) } },
            { "BuyPrefab", new object[] { typeof(BuyGO) } },
            { "MaterialPrefab", new object[] { typeof(BuyMaterialButton), typeof(Button) } },
            { "QuestButtonPrefab", new object[] { typeof(PopupQuestButton), typeof(Button) } },
            { "QuestBuddyButtonPrefab", new object[] { typeof(PopupQuestBuddyButton), typeof(Button) } },
            { "QuestDungeonButtonPrefab", new object[] { typeof(ListItemButton), typeof(Button) } },
            { "QuestCookButtonPrefab", new object[] { typeof(PopupQuestCookButton), typeof(Button) } },
            { "ListBuddyButtonPrefab", new object[] { typeof(PopupListButton), typeof(Button) } },
            { "ListItemButtonPrefab", new object[] { typeof(ListItemButton), typeof(Button) } },
            { "ListCookButtonPrefab", new object[] { typeof(PopupCookListButton), typeof(Button) } },
            { "ListBackButtonPrefab", new object[] { typeof(PopupListHelpGO), typeof(Button) } },
            { "ListHelpPrefab", new object[] { typeof(PopupListHelpGO) } },
            { "GraphPrefab", new object[] { typeof(GraphGO) } },
            { "MemoryPrefab", new object[] { typeof(MemoryGO) } },
            { "ConfigPrefab", new object[] { typeof(ConfigGO) } },
            { "DialogPrefab", new object[] { typeof(DialogGO) } },
            { "TextListItemPrefab", new object[] { typeof(TextListItem) } },
            { "EditNamePrefab", new object[] { typeof(EditNameGO) } },
            { "PickPrefab", new object[] { typeof(PickGO) } },
            { "DotPrefab", new object[] { typeof(Image) } },
            { "HeartPrefab", new object[] { typeof(GraphHeartGO) } },
            { "ListItemPrefab", new object[] { typeof(ListItemButton), typeof(Button) } },
            { "QuestionPrefab", new object[] { typeof(QuestionGO) } },
            { "LogPrefab", new object[] { typeof(TalkerGO), typeof(Button), "text/body", typeof(Text) } },
            { "ShopGO.ItemPrefab", new object[] { typeof(ShopItemGO), typeof(Button) } },
            { "PickGO.ItemPrefab", new object[] { typeof(PickItem), typeof(Button) } },
            { "MemoryGO.ItemPrefab", new object[] { typeof(Image), typeof(Button) } },
            { "CatGO.AnswerPrefab", new object[] { typeof(AnswerGO) } },
            { "QuestionGO.AnswerPrefab", new object[] { typeof(QuestionAnswerItem), typeof(Button) } },
            { "TutorialCanvas.MoneyGO", new object[] { typeof(Text), typeof(MoneyText) } },
            { "TavernCanvas.ReviewGO", new object[] { "frame/emo", typeof(Image), typeof(EmoImage) } },
            { "SwallowImage.ChiefGO", new object[] { typeof(HeroIcon) } },
            { "SwallowImage.BuddyGO", new object[] { typeof(HeroIcon) } },
            { "SwallowImage.ResultGO", new object[] { typeof(ResultGO) } },
            { "HearthCanvas.ResultGO", new object[] { typeof(ResultGO) } },
            { "GraphGO.Page2", new object[] { typeof(HeroDetailGO) } },
            { "GraphGO.Hero", new object[] { typeof(Button) } },
            { "CatGO.FocusGameObject", new object[] { typeof(Button) } },
        };

        /// <summary>
        /// Element counts for array fields; a missing key gives one element. Each element is
        /// resolved with the same key, so Parents, Positions and Inactive apply to all of them.
        /// Example: "MapScroll.Table" gives 7 children named Table0 to Table6 under "content". When
        /// a Names entry exists, elements take names[index], so the count must not exceed that
        /// array's length. A count of 0 yields an empty array.
        /// </summary>
        public static readonly Dictionary<string, int> Counts = new Dictionary<string, int>
        {
            { "MapScroll.Table", 7 },
            { "MapScroll.GradeFocus", 5 },
            { "TableGameObject.Chair", 4 },
            { "MenuGO.ButtonImage", 4 },
            { "ShopGO.TabLabelText", 3 },
            { "ShopGO.TabBarImage", 3 },
            { "GraphGO.Hero", 6 },
            { "GraphGO.HeroName", 6 },
            { "HeroDetailGO.LikeImage", 3 },
            { "HeroDetailGO.DislikeImage", 3 },
            { "ResultGO.HeartImage", 5 },
            { "PopupListButton.HeartImage", 4 },
            { "PopupQuestBuddyButton.HeartImage", 4 },
            { "PopupCookListButton.MaterialImage", 3 },
            { "PopupCookListButton.NumText", 3 },
            { "PopupQuestCookButton.MaterialImage", 3 },
            { "SwallowImage.BgImage", 2 },
            { "MemoryGO.HearthButton", 2 },
            { "MemoryGO.ButtonText", 4 },
            { "ConfigGO.DebugButtons", 0 },
            { "TimelineGO.TimelineItems", 3 },
        };

        /// <summary>
        /// Where a field's object sits below the script's object.
        /// </summary>
        public static readonly Dictionary<string, string> Parents = new Dictionary<string, string>
        {
            { "MapScroll.BgImage", "content" },
            { "MapScroll.QuestRT", "content" },
            { "MapScroll.OffenseRT", "content" },
            { "MapScroll.DefenseRT", "content" },
            { "MapScroll.Table", "content" },
            { "MapScroll.GradeFocus", "content" },
            { "MapScroll.HearthEmo", "content" },
            { "TutorialCanvas.Chief", "Map/content" },
            { "TutorialCanvas.Buddy", "Map/content" },
            { "TutorialCanvas.EntryRT", "Map/content" },
            { "TutorialCanvas.ChairRT", "Map/content" },
            { "TutorialCanvas.QuestRT", "Map/content" },
            { "SwallowImage.ChiefGO", "ZoomTransform" },
            { "SwallowImage.BuddyGO", "ZoomTransform" },
            { "SwallowImage.BgImage", "ZoomTransform" },
            { "SwallowImage.AutoImage", "MenuGO" },
            { "SwallowImage.SkipImage", "MenuGO" },
            { "ConfigGO.SNSText", "ButtonsPage" },
            { "ConfigGO.CouponInput", "CouponPage" },
            { "ConfigGO.SendButton", "CouponPage" },
            { "ConfigGO.CouponText", "CouponPage" },
            { "GraphGO.Hero", "Page1" },
            { "GraphGO.HeroName", "Page1" },
            { "GraphGO.DotsGO", "Page1" },
            { "MemoryGO.ItemScroll", "Page1" },
            { "MemoryGO.TitleText", "Page2" },
            { "MemoryGO.BodyText", "Page2" },
            { "MemoryGO.IconImage", "Page2" },
            { "MemoryGO.HearthButton", "Page2" },
            { "MemoryGO.ButtonText", "Page2" },
            { "MemoryGO.ButtonsGO", "Page2" },
            { "MemoryGO.RivalButton", "Page2" },
            { "ShopGO.TabLabelText", "TabGO" },
            { "ShopGO.TabBarImage", "TabGO" },
            { "GhostButton.AbsentListTransform", "AbsentGO" },
            { "CatGO.BlackRT", "BlackCat" },
            { "CatGO.WhiteRT", "WhiteCat" },
            { "CatGO.FocusQuestionText", "FocusGameObject" },
            { "CatGO.FocusAnswerText", "FocusGameObject" },
            { "PopupImage.QuestContent", "QuestScroll" },
            { "TalkerGO.IconImage", "IconLayoutGO" },
            { "TalkerGO.InitialText", "IconLayoutGO" },
            { "QuestionGO.LoadingText", "LoadingGO" },
            { "QuestionGO.TitleText", "ContentGO" },
            { "QuestionGO.QuestionInput", "ContentGO" },
            { "QuestionGO.QandAScroll", "ContentGO" },
            { "QuestionGO.QuestionText", "ContentGO/QandAScroll" },
            { "QuestionGO.AnswerText", "ContentGO/QandAScroll" },
            { "QuestionGO.SubmitText", "ContentGO" },
            { "AnswerGO.LoadingText", "LoadingGO" },
            { "AnswerGO.QuestionText", "ContentGO" },
            { "AnswerGO.AnswerInput", "ContentGO" },
        };

        /// <summary>
        /// Names (or paths) of a field's objects, one for each element of an array.
        /// </summary>
        public static readonly Dictionary<string, string[]> Names = new Dictionary<string, string[]>
        {
            { "MenuGO.ButtonImage", new[] { "Graph", "Shop", "Book", "Config" } },
            { "ShopGO.TabLabelText", new[] { "Tavern/Label", "Cook/Label", "Dungeon/Label" } },
            { "ShopGO.TabBarImage", new[] { "Tavern/Bar", "Cook/Bar", "Dungeon/Bar" } },
            { "SwallowImage.AutoImage", new[] { "Auto" } },
            { "SwallowImage.SkipImage", new[] { "Skip" } },
            { "MemoryGO.ButtonText", new[] { "HearthButton0/ButtonText0", "HearthButton1/ButtonText1", "ButtonsGO/QuestSuccess/ButtonText2", "ButtonsGO/QuestFail/ButtonText3" } },
        };

        /// <summary>
        /// Buttons of handlers the rule doesn't place, with the argument each passes.
        /// </summary>
        public static readonly Dictionary<string, (string, object)[]> Handlers = new Dictionary<string, (string, object)[]>
        {
            { "TutorialCanvas.OnShopClick", new (string, object)[] { ("MenuGO/Shop", null) } },
            { "TavernCanvas.Review", new (string, object)[] { ("ReviewGO/Review", null) } },
            { "MenuGO.OnNewGameClick", new (string, object)[] { ("NewGameGO/NewGame", null) } },
            { "ShopGO.OnTabClick", new (string, object)[] { ("TabGO/Tavern", 0), ("TabGO/Cook", 1), ("TabGO/Dungeon", 2) } },
            { "PopupImage.OnClickAnswer", new (string, object)[] { ("Answer1Button", 0), ("Answer2Button", 1) } },
            { "SwallowImage.OnAutoClick", new (string, object)[] { ("MenuGO/Auto", null) } },
            { "SwallowImage.OnSkipClick", new (string, object)[] { ("MenuGO/Skip", null) } },
            { "SwallowImage.OnLogClick", new (string, object)[] { ("MenuGO/Log", null) } },
            { "ConfigGO.OnMessageBackClick", new (string, object)[] { ("MessagePage/MessageBack", null) } },
            { "ConfigGO.OnCouponClick", new (string, object)[] { ("ButtonsPage/Coupon", null) } },
            { "ConfigGO.OnCouponSendClick", new (string, object)[] { ("CouponPage/SendButton", null) } },
            { "ConfigGO.OnCouponBackClick", new (string, object)[] { ("CouponPage/CouponBack", null) } },
            { "ConfigGO.OnCreditItemClick", new (string, object)[] { ("CreditPage/DOTween", "http://dotween.demigiant.com") } },
            { "ConfigGO.OnCreditBackClick", new (string, object)[] { ("CreditPage/CreditBack", null) } },
            { "ConfigGO.OnResetClick", new (string, object)[] { ("ButtonsPage/Reset", 0), ("ButtonsPage/ResetSkipTutorial", 1) } },
            { "ConfigGO.OnDebugCouponClick", new (string, object)[] { ("ButtonsPage/AdCouponOff", 0), ("ButtonsPage/AdCouponOn", 1) } },
            { "GraphGO.OnBackClick", new (string, object)[] { ("Page2/Back", null) } },
            { "GraphGO.OnEditClick", new (string, object)[] { ("Page2/EditText", null) } },
            { "GraphGO.OnSocialClick", new (string, object)[] { ("Page2/SocialText", null) } },
            { "MemoryGO.OnBackClick", new (string, object)[] { ("Page2/Back", null) } },
            { "MemoryGO.OnQuestClick", new (string, object)[] { ("Page2/ButtonsGO/QuestSuccess", 1), ("Page2/ButtonsGO/QuestFail", 0) } },
            { "MemoryGO.OnHearthClick", new (string, object)[] { ("Page2/HearthButton0", 1), ("Page2/HearthButton1", 0) } },
            { "GhostButton.OnAbsentCloseClick", new (string, object)[] { ("AbsentGO/AbsentClose", null) } },
            { "CatGO.OnBlackClick", new (string, object)[] { ("BlackCat", null) } },
            { "CatGO.OnWhiteClick", new (string, object)[] { ("WhiteCat", null) } },
            { "QuestionGO.OnCommitClick", new (string, object)[] { ("SubmitText", null) } },
            { "AnswerGO.OnCommitClick", new (string, object)[] { ("ContentGO/Commit", null) } },
            { "AnswerGO.OnRetryClick", new (string, object)[] { ("ContentGO/Retry", null) } },
        };

        /// <summary>
        /// The object under which a script's other handler buttons sit.
        /// </summary>
        public static readonly Dictionary<string, string> HandlerParents = new Dictionary<string, string>
        {
            { "ConfigGO", "ButtonsPage" },
        };

        /// <summary>
        /// child deactivates these objects right after creating or finding them, and it does so for
        /// every array element sharing the key. "MenuGO.SwallowImage" and "ShopItemGO.SwallowImage"
        /// also appear in Colors, so they start hidden and also receive the half-transparent black
        /// tint when their component is a Graphic.
        /// </summary>
        public static readonly HashSet<string> Inactive = new HashSet<string>
        {
            "TavernCanvas.ReviewGO", "TavernCanvas.TurnText", "TutorialCanvas.FrameImage",
            "MenuGO.SmokeImage", "MenuGO.NewHeroPanel", "MenuGO.SwallowImage", "MenuGO.NewGameGO",
            "ConfigGO.MessagePage", "ConfigGO.CouponPage", "ConfigGO.CreditPage", "MemoryGO.Page2",
            "GhostButton.AbsentGO", "CatGO.FocusGameObject", "ShopItemGO.SwallowImage",
            "SwallowImage.ResultGO", "SwallowImage.LogScroll", "HearthCanvas.ResultGO",
        };

        /// <summary>
        /// Overlays that cover what is not yet open.
        /// </summary>
        public static readonly Dictionary<string, Color> Colors = new Dictionary<string, Color>
        {
            { "ShopItemGO.SwallowImage", new Color(0, 0, 0, 0.5f) },
            { "MenuGO.SwallowImage", new Color(0, 0, 0, 0.5f) },
        };

        /// <summary>
        /// Where the tutorial's heroes start and walk to.
        /// </summary>
        public static readonly Dictionary<string, Vector3> Positions = new Dictionary<string, Vector3>
        {
            { "TutorialCanvas.Chief", new Vector3(0, -600) },
            { "TutorialCanvas.Buddy", new Vector3(300, -600) },
            { "TutorialCanvas.EntryRT", new Vector3(0, -300) },
            { "TutorialCanvas.ChairRT", new Vector3(-300, 0) },
            { "TutorialCanvas.QuestRT", new Vector3(300, 0) },
        };
    }
}
