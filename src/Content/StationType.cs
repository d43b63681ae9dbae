namespace RagnarokValheim.Content
{
    /// <summary>Função de uma estação Ragnarok (RoStation.Interact).</summary>
    public enum StationType { Shop, Refiner, CardAltar, Forge, RuneTable }
}
