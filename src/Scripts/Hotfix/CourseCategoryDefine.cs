/*
 * Integer course category ids. The numbering has gaps, so values such as 2 or 5 have no constant
 * here.
 */
namespace Scripts.Hotfix
{
    public static class CourseCategoryDefine
    {
        /// <summary>
        /// Seventeen of the 21 ids share the ZhuanXiangKe_ prefix; the other four are ChangGuiKe,
        /// YiZhouLiangKe, JingSaiKe and JiXunKe.
        /// </summary>
        public const int ChangGuiKe = 1;
        public const int ZhuanXiangKe_LanQiaoBei = 3;
        public const int ZhuanXiangKe_DengJiKaoShi = 4;
        public const int ZhuanXiangKe_CSP_S = 7;
        public const int ZhuanXiangKe_CSP_J = 8;
        public const int YiZhouLiangKe = 10;
        public const int JingSaiKe = 15;
        public const int JiXunKe = 16;
        public const int ZhuanXiangKe_GESP = 17;
        public const int ZhuanXiangKe_YAD = 18;
        public const int ZhuanXiangKe_NOI = 19;
        public const int ZhuanXiangKe_NOIP = 20;
        public const int ZhuanXiangKe_SaiShiZhuanXiang = 21;
        public const int ZhuanXiangKe_ICC = 22;
        public const int ZhuanXiangKe_AILD = 23;
        public const int ZhuanXiangKe_TLB = 24;
        public const int ZhuanXiangKe_CTL = 25;
        public const int ZhuanXiangKe_JMNL = 26;
        public const int ZhuanXiangKe_CAMH = 27;
        public const int ZhuanXiangKe_AIIC = 28;
        public const int ZhuanXiangKe_HSWH = 29;
    }
}
