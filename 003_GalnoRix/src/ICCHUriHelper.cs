/*
 * Declares a helper that exposes the current enumUriType. AddListener and RemoveListener manage
 * the objects that receive AfterUriChange with the type.
 */
namespace GalnoRix
{
    public interface ICCHUriHelperListener : ICCHListener
    {
        void AfterUriChange(enumUriType AUriType);
    }

    public interface ICCHUriHelper : ICCHPropertiesListener, ICCHListener
    {
        enumUriType GetUriType();
        void        Init();
        void        AddListener(ICCHUriHelperListener AListener);
        void        RemoveListener(ICCHUriHelperListener AListener);
    }
}
