/*
 * Two single-bit flag values, 1 and 2, that can be combined.
 */
namespace JalviBex.Mobile.AntiVirus.Updater {
    public enum StatusFlag : uint {
        First = 1,
        Second = 2
    }
}
