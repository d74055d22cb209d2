namespace GalnoRix
{
    /// <summary>
    /// Two-step protocol: pasteQuery sets allow, then paste does the work.
    /// </summary>
    public interface IDragDrop
    {
        bool pasteQuery(object obj, ref bool allow);
        /// <summary>
        /// PerformCut returned true means the source may be removed, as for a move.
        /// </summary>
        bool paste(object obj, ref bool PerformCut);  //Si déplacement, informer que l'on peut virer l'original
    }
}
