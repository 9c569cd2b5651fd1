namespace Scripts.Application.Models
{
    /// <summary>
    /// Part of the player's avatar that an equipment or a colour applies to. The screens spell
    /// some parts differently (Shoe/shoes, Hair/hair, Top/top, ...); those spellings share one
    /// value. The table files give the part by its number.
    /// </summary>
    public enum ModelType
    {
        /// <summary>Any part (filters that show every part).</summary>
        Multi = 0,
        Suit = 1,
        Hair = 2,
        hair = Hair,
        HairSide = 3,
        Top = 4,
        top = Top,
        Bottom = 5,
        bottom = Bottom,
        pants = 6,
        pantsRealShorts = 7,
        Shoe = 8,
        shoe = Shoe,
        shoes = Shoe,
        Decorate = 9,
        decoration = Decorate,
        hat = 10,
        necklace = 11,
        kneecap = 12,
        hand = 13,
        ClotheOrnamentLeft = 14,
        Body = 15,
        body = Body,
        body_extra = 16,
        Whole = 17,
        Equip = 18,
        head = 19,
        head_extra = 20,
        Face = 21,
        face = Face,
        Jaw = 22,
        SKIN_COLOR = 23,
        Eye = 24,
        EYES = Eye,
        Eyebrow = 25,
        EYEBROW = Eyebrow,
        eyebrow = Eyebrow,
        lash = 26,
        Lip = 27,
        lips = Lip,
        MOUTH = Lip,
        Blush = 28,
        MAKEUP = 29,
        Makeup = MAKEUP,
        recommend = 30,
        recommendEquip = 31,
        EXHIBITING_FOR_PURCHASING = 32
    }
}
