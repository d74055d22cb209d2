/*
 * Declares edit-state members for one server record: edit checks, Post, Cancel, delete, the
 * editing IUser and an int object value.
 */
using System;

namespace GalnoRix
{
    public interface IServerSingleItem : IServerItem
    {
        void Post();
        bool delete();
        void Cancel();
        bool EditableAndEdit();
        bool Edit();
        bool Editable();
        IUser EditedBy();
        String EditedByName();
        bool __ReadOnly();

        int GetObject();
        void SetObject(int aValue);
    }
}
