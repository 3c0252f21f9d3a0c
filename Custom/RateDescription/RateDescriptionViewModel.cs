/*
 * Holds the list of rate descriptions, seeded with three built-in entries so text can be shown
 * before or without a download.
 */
using System.Collections.Generic;
namespace Custom.RateDescription
{
    public class RateDescriptionViewModel
    {
        public List<RateDescriptionModel> RateDescription { get; set; }
        public RateDescriptionViewModel()
        {
            RateDescription = new List<RateDescriptionModel>();
            // The entries carry the culture tags zhcn, zhtw and enus; a successful read clears all
            // three and replaces them.
            RateDescription.Add(new RateDescriptionModel() { Title = "5星好评解锁独家功能", Content = "5星加留言好评，立刻解锁只有付费才能拥有的「快速刷新电量磁贴」功能 (请前往「设置」勾选「快速刷新电量磁贴」)，立刻省下赞助费用!"
            , UICultureType = "zhcn"});
            RateDescription.Add(new RateDescriptionModel() { Title = "5星好評解鎖獨家功能", Content = "5星加留言好評，立刻解鎖只有付費才能擁有的「快速刷新電量動態磚」 (請前往「設定」勾選「快速刷新電量動態磚」)，立刻省下贊助費用!"
            , UICultureType = "zhtw" });
            RateDescription.Add(new RateDescriptionModel() { Title = "Like Battery+?", Content = "If you like this app, please give us 5 star rate to unlock exclusive features (Fast refresh tile)!", UICultureType = "enus" });
        }
    }
}
