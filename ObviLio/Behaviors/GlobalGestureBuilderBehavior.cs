/*
 * Builds key bindings on a target element from a list of view-model items. Three property-name
 * strings tell reflection which property of each item holds the key, the modifier keys and the
 * command. Setting GestureSource clears the element's input bindings and adds one KeyBinding per
 * item. If the list raises change notifications, added items gain bindings and removed items lose
 * their matching binding. Detaching unsubscribes from the current list.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace ObviLio.Behaviors
{
    public class GlobalGestureBuilderBehavior : Behavior<Window>
    {
        /// <summary>
        /// The change callback acts only on non-null IList values. Setting this to null leaves the
        /// current bindings and subscription as they are.
        /// </summary>
        public static readonly DependencyProperty GestureSourceProperty = DependencyProperty.Register("GestureSource", typeof(IList), typeof(GlobalGestureBuilderBehavior), new UIPropertyMetadata(null, GestureSourceChanged));

        /// <summary>
        /// Must be set before GestureSource, because GesturesChanged does nothing while this is
        /// null. This property has no change callback, so setting it later does not rebuild the
        /// bindings.
        /// </summary>
        public static readonly DependencyProperty InputBindingElementProperty = DependencyProperty.Register("InputBindingElement", typeof(UIElement), typeof(GlobalGestureBuilderBehavior), new UIPropertyMetadata(null));

        private const string PROPERTY_NOT_FOUND_EXCEPTION_MESSAGE = "Property {0} does not exist for menu data item.";
        private const string PROPERTY_TYPE_EXCEPTION_MESSAGE = "Property {0} is not of the correct type.";

        public string GesturePropertyName { get; set; }
        public string InputModifierKeyPropertyName { get; set; }
        public string InputKeyPropertyName { get; set; }
        public string InputCommandPropertyName { get; set; }

        public IList GestureSource
        {
            get { return (IList)GetValue(GestureSourceProperty); }
            set { SetValue(GestureSourceProperty, value); }
        }

        public UIElement InputBindingElement
        {
            get { return (UIElement)GetValue(InputBindingElementProperty); }
            set { SetValue(InputBindingElementProperty, value); }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            if (GestureSource == null)
            {
                return;
            }

            var collectionChanged = GestureSource as INotifyCollectionChanged;
            if (collectionChanged != null)
            {
                collectionChanged.CollectionChanged -= GestureCollectionChanged;
            }
        }

        private void GesturesChanged(IEnumerable gestures)
        {
            if (InputBindingElement == null || gestures == null)
            {
                return;
            }

            // Inside the change callback, GestureSource already returns the new list.
            // Unsubscribing before subscribing keeps the handler attached only once, even when the
            // same list is assigned again.
            var oldCollectionChanged = GestureSource as INotifyCollectionChanged;
            if (oldCollectionChanged != null)
            {
                oldCollectionChanged.CollectionChanged -= GestureCollectionChanged;
            }

            var gestureCollectionChanged = gestures as INotifyCollectionChanged;
            if (gestureCollectionChanged != null)
            {
                gestureCollectionChanged.CollectionChanged += GestureCollectionChanged;
            }

            // Clears every input binding on the element, including bindings this behavior did not
            // add.
            InputBindingElement.InputBindings.Clear();

            foreach (var gesture in gestures)
            {
                // A null item, or an item that lacks a named property, throws here and leaves the
                // binding list only partly rebuilt.
                InputBinding binding = GetInputBindingFromVm(gesture);
                InputBindingElement.InputBindings.Add(binding);
            }
        }

        /// <summary>
        /// Example: an item whose key property holds Key.S, whose modifier property holds
        /// ModifierKeys.Control and whose command property holds a command yields a Ctrl+S
        /// KeyBinding for that command. KeyGesture throws for some combinations, such as a letter
        /// key with no modifier.
        /// </summary>
        private InputBinding GetInputBindingFromVm(object vm)
        {
            if (vm == null)
            {
                throw new ArgumentNullException("vm", "ViewModel cannot be null");
            }

            var key = GetReflectedProperty<Key>(vm, InputKeyPropertyName);
            var modifierKeys = GetReflectedProperty<ModifierKeys>(vm, InputModifierKeyPropertyName);
            var inputCommand = GetReflectedProperty<ICommand>(vm, InputCommandPropertyName);

            return new KeyBinding(inputCommand, new KeyGesture(key, modifierKeys));
        }

        private void GestureCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (InputBindingElement == null)
            {
                return;
            }

            // Removals run before additions, so a Replace notification with the same gesture ends
            // with the new item's binding present.
            if (e.OldItems != null)
            {
                foreach (var gesture in e.OldItems)
                {
                    // The gesture is rebuilt from the removed item's current property values. If
                    // those values changed after the item was added, no match is found and the old
                    // binding stays.
                    var binding = (KeyBinding)GetInputBindingFromVm(gesture);
                    // A new KeyBinding instance is created here, so the existing binding is found
                    // by its key, modifiers and command.
                    KeyBinding match = null;
                    foreach (InputBinding existing in InputBindingElement.InputBindings)
                    {
                        var keyBinding = existing as KeyBinding;
                        if (keyBinding != null && keyBinding.Key == binding.Key && keyBinding.Modifiers == binding.Modifiers && keyBinding.Command == binding.Command)
                        {
                            match = keyBinding;
                            // Only the first match is removed, so duplicate gestures lose one
                            // binding per removed item.
                            break;
                        }
                    }

                    if (match != null)
                    {
                        InputBindingElement.InputBindings.Remove(match);
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (var gesture in e.NewItems)
                {
                    InputBindingElement.InputBindings.Add(GetInputBindingFromVm(gesture));
                }
            }
        }

        /// <summary>
        /// Static because dependency property callbacks are static; it forwards to the owning
        /// behavior instance.
        /// </summary>
        private static void GestureSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                return;
            }

            var behavior = obj as GlobalGestureBuilderBehavior;
            var collection = e.NewValue as IList;

            if (behavior != null && collection != null)
            {
                behavior.GesturesChanged(collection);
            }
        }

        /// <summary>
        /// If the property name was never set, GetProperty throws ArgumentNullException before the
        /// not-found check runs.
        /// </summary>
        private static T GetReflectedProperty<T>(object menuItemData, string propertyName)
        {
            var propertyInfo = menuItemData.GetType().GetProperty(propertyName);
            if (propertyInfo == null)
            {
                throw new InvalidOperationException(string.Format(PROPERTY_NOT_FOUND_EXCEPTION_MESSAGE, propertyName));
            }

            // Key? and ModifierKeys? properties are read as Key and ModifierKeys.
            var propertyType = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;
            // The property's declared type is checked, not its value. Example: a Key? property
            // unwraps to Key and passes for Key, but an object-typed property holding a Key fails.
            // Any type that implements ICommand passes for ICommand.
            if (!typeof(T).IsAssignableFrom(propertyType))
            {
                throw new InvalidOperationException(string.Format(PROPERTY_TYPE_EXCEPTION_MESSAGE, propertyName));
            }

            // A null value in a Key? or ModifierKeys? property makes this cast to a value type
            // throw NullReferenceException.
            return (T)propertyInfo.GetValue(menuItemData, null);
        }
    }
}
