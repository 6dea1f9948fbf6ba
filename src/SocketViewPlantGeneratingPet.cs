/*
 * A bush that may hide a wild pet. It works as SocketViewPlant (sway, rustle, one send per
 * cooldown when this player's character walks in), but sends
 * CTSSocketViewPlantGeneratingPetTriggerEnter with the bush's view id and position; when the
 * server lets a pet out, the room receives STCSocketViewPlantGeneratingPetTriggerEnter and the pet
 * emerges from the foliage. The quest arrow also points at the nearest bush for forage objectives.
 */
public class SocketViewPlantGeneratingPet : SocketViewPlant
{
    protected override void SendTriggerEnter(int viewId, CharacterContainer mine)
    {
        Engine.Main.SendClass(new CTSSocketViewPlantGeneratingPetTriggerEnter()
        {
            ViewId = viewId,
            Position = GetPlantPosition()
        });
    }
}
