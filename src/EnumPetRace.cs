/// <summary>
/// Pet races numbered by declaration order: Ratonon 0, Poko 1, Blop 2.
/// </summary>
public enum EnumPetRace { Ratonon, Poko, Blop }
