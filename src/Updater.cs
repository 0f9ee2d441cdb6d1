using UnityEngine;

public static class Updater {

    /// <summary>
    /// Used when no priority is given to the group factories.
    /// </summary>
    public const int PRIORITY_DEFAULT = 0;

    public interface IGroup<TElementType> {
        /// <summary>
        /// The returned state links an element to this group; its Enabled flag controls whether it
        /// is updated.
        /// </summary>
        IElementState<TElementType> CreateElementState (TElementType element);
    }

    public interface IElementState {
        bool Enabled { get; set; }
    }

    public interface IElementState<TElementType> : IElementState {
        TElementType Element { get; }
        IGroup<TElementType> Group { get; }
    }

    public interface IElement {

        void UpdaterUpdate (Time time);

        void UpdaterLateUpdate (Time time);
    }

    /// <summary>
    /// Passed to each element so all elements of a frame see the same delta values.
    /// </summary>
    public struct Time {
        public float deltaTime;
        public float unscaledDeltaTime;
    }

    /// <summary>
    /// Create groups of source type, Then Update() is update and LateUpdate() is LateUpdate.
    /// </summary>
    /// <typeparam name="TElementType"></typeparam>
    /// <param name="priority"></param>
    /// <returns></returns>
    public static IGroup<TElementType> CreateGroupAll<TElementType>( int priority = PRIORITY_DEFAULT ) where TElementType : IElement {
        // All group factories forward to the single UpdaterUpdate instance.
        return UpdaterUpdate.Instance.CreateGroupAll<TElementType>( priority );
    }

    /// <summary>
    /// Create groups of source type, Then Update() is update.
    /// </summary>
    /// <typeparam name="TElementType"></typeparam>
    /// <param name="priority"></param>
    /// <returns></returns>
    public static IGroup<TElementType> CreateGroupUpdate<TElementType>( int priority = PRIORITY_DEFAULT ) where TElementType : IElement {
        return UpdaterUpdate.Instance.CreateGroupUpdate<TElementType>( priority );
    }

    /// <summary>
    /// Create groups of source type, Then LateUpdate() is LateUpdate.
    /// </summary>
    /// <typeparam name="TElementType"></typeparam>
    /// <param name="priority"></param>
    /// <returns></returns>
    public static IGroup<TElementType> CreateGroupLateUpdate<TElementType>( int priority = PRIORITY_DEFAULT ) where TElementType : IElement {
        return UpdaterUpdate.Instance.CreateGroupLateUpdate<TElementType>( priority );
    }

    /// <summary>
    /// Default groups.
    /// </summary>
    public static class DefaultGroups {

        /// <summary>
        /// Get the default group (just wrapped here for ease of use).
        /// </summary>
        /// <typeparam name="TElementType"></typeparam>
        /// <returns></returns>
        public static IGroup<TElementType> Get<TElementType>() where TElementType : IElement {
            // Elements that need no particular priority share this group.
            return UpdaterUpdate.Instance.GetDefaultGroup<TElementType>();
        }
        /// <summary>
        /// Create element state for the default group (just wrapped here for ease of use).
        /// </summary>
        /// <typeparam name="TElementType"></typeparam>
        /// <param name="element"></param>
        /// <returns></returns>
        public static IElementState<TElementType> CreateElementState<TElementType>( TElementType element ) where TElementType : IElement {
            return UpdaterUpdate.Instance.DefaultGroupsCreateElementState<TElementType>( element );
        }
    }
}
