namespace Tavern.Common
{
    /// <summary>
    /// A row of the shop's tavern tab. Tavern[i] raises the tavern from grade i+1; the last row is the
    /// new game.
    /// </summary>
    public class ShopItem
    {
        public int Price;
        public string Icon;
        public string Title;
        public string Desc;

        /// <summary>
        /// The first upgrade costs no more than one quest's fee, so the tutorial can buy it.
        /// </summary>
        public static ShopItem[] Tavern = new ShopItem[]
        {
            new ShopItem { Price = 1000, Icon = "Icon/tavern_1", Title = "扩建酒吧Lv2", Desc = "会有新的勇者来哦" },
            new ShopItem { Price = 3000, Icon = "Icon/tavern_2", Title = "扩建酒吧Lv3", Desc = "会有新的勇者来哦" },
            new ShopItem { Price = 6000, Icon = "Icon/tavern_3", Title = "扩建酒吧Lv4", Desc = "会有新的勇者来哦" },
            new ShopItem { Price = 10000, Icon = "Icon/tavern_4", Title = "扩建酒吧Lv5", Desc = "会有新的勇者来哦" },
            new ShopItem { Price = 15000, Icon = "Icon/tavern_5", Title = "扩建酒吧Lv6", Desc = "勇者们开始表白了" },
            new ShopItem { Price = 20000, Icon = "Icon/emo", Title = "重新开始", Desc = "保留回忆，从第一天重新开始" },
        };
    }
}
