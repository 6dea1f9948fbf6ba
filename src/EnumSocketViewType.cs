/// <summary>
/// Socket view kinds, implicitly numbered 0 to 2 in declaration order.
/// </summary>
public enum EnumSocketViewType
{
    PLANT_GENERATING_PET,
    TREE_ABLE_TO_CUT,
    FLOWER_IN_BOX,

}
