/*
 * Keeps a two-slot history of state collections: each push moves the current set into the previous
 * slot, and readers get both as one pair. The camera-mode store can also change one model inside
 * the current set in place, under the same lock as push and read.
 */
using ElmeRex.Context.Models;
using System.Collections.Generic;
using System.Linq;

namespace ElmeRex.States
{
    public abstract class BaseStateStore<T> : IStateStore<T>
    {
        /// <summary>
        /// Being static in a generic class, one lock exists per closed type T, shared by every
        /// store of that T.
        /// </summary>
        protected static object _statesLock = new object();
        protected IEnumerable<T> _previousStates;
        protected IEnumerable<T> _currentStates;

        public BaseStateStore()
        {
            _previousStates = new List<T>();
            _currentStates = new List<T>();
        }

        public StateStoreItem<T> GetStates()
        {
            lock (_statesLock)
            {
                return new StateStoreItem<T>(_currentStates, _previousStates);
            }
        }

        public void PushStates(IEnumerable<T> current)
        {
            lock (_statesLock)
            {
                _previousStates = _currentStates;
                // Null input becomes an empty list, so readers never see a null current set.
                _currentStates = current ?? new List<T>();
            }
        }
    }

    public class StateStoreItem<T>
    {
        public StateStoreItem()
        { }

        public StateStoreItem(IEnumerable<T> current, IEnumerable<T> previous)
        {
            CurrentStates = current;
            PreviousStates = previous;
        }

        public IEnumerable<T> CurrentStates { get; set; }
        public IEnumerable<T> PreviousStates { get; set; }
    }

    public class BspStateStore : BaseStateStore<BspComplexStateModel>, IBspStateStore
    {
        public void UpdateMode(int id, BSPCameraMode mode)
        {
            lock (_statesLock)
            {
                // SingleOrDefault throws if two models share the id; no match leaves everything
                // unchanged.
                BspComplexStateModel complexModel = _currentStates.SingleOrDefault(s => s.ComplexId == id);

                if (complexModel != null)
                {
                    // Edits the model object itself, so items already returned by GetStates show
                    // the change too.
                    complexModel.CameraMode = mode;
                }
            }
        }
    }

    public class PiranStateStore : BaseStateStore<PiranComplexStateModel>, IPiranStateStore
    {
    }

    public interface IStateStore<T>
    {
        StateStoreItem<T> GetStates();
        void PushStates(IEnumerable<T> states);
    }

    public interface IBspStateStore : IStateStore<BspComplexStateModel>
    {
        void UpdateMode(int id, BSPCameraMode mode);
    }

    public interface IPiranStateStore : IStateStore<PiranComplexStateModel>
    {
    }
}
