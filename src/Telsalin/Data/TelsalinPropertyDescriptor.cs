/*
 * A PropertyDescriptor that reads and writes one named value on a DataBoundHandler component.
 * GetValue uses HandlerGetItem with index -1, while SetValue and ResetValue go through
 * HandlerReplace and so also raise the handler's change events. PropertyType is the type given at
 * construction, and ComponentType is the owner's runtime type. The remaining metadata is fixed:
 * not browsable, not localizable, not read-only, with no category or converter.
 */
using System;
using System.ComponentModel;

namespace Telsalin.Data {



    public class TelsalinPropertyDescriptor : PropertyDescriptor {
        private object _owner;
        private DataBoundHandler _handler;
        private string _name;
        private Type _type;

        /// <summary>
        /// The owner is kept only for ComponentType and GetOwner.
        /// </summary>
        public TelsalinPropertyDescriptor(string name, DataBoundHandler handler, object owner, Type type) : base(name, null) {
            _owner = owner;
            _name = name;
            _handler = handler;
            _type = type;
        }

        /// <summary>
        /// Leaves the owner, name, handler and type null, so PropertyType and DisplayName return
        /// null and ComponentType requires an owner.
        /// </summary>
        public TelsalinPropertyDescriptor(MemberDescriptor mdesc) : base(mdesc, null) {
        }

        public object GetOwner() {
            return _owner;
        }

        protected override Attribute[] AttributeArray {
            get {
                return null;
            }
        }

        public override AttributeCollection Attributes {
            get {
                return new System.ComponentModel.AttributeCollection(AttributeArray);
            }
        }

        public override string Category {
            get {
                return null;
            }
        }

        public override Type ComponentType {
            get {
                Type result = _owner.GetType();
                GC.KeepAlive(this);
                return result;
            }
        }

        public override TypeConverter Converter {
            get {
                return null;
            }
        }

        public override string Description {
            get {
                return "Generic Telsalin Property";
            }
        }

        public override bool DesignTimeOnly {
            get {
                return false;
            }
        }

        public override bool IsLocalizable {
            get {
                return false;
            }
        }

        public override bool IsReadOnly {
            get {
                return false;
            }
        }

        public override bool SupportsChangeEvents {
            get {
                return true;
            }
        }

        public DesignerSerializationVisibility SerializationVisibility {
            get {
                return DesignerSerializationVisibility.Hidden;
            }
        }

        public override Type PropertyType {
            get {
                return _type;
            }
        }

        public override string DisplayName {
            get {
                return _name;
            }
        }

        public override bool IsBrowsable {
            get {
                return false;
            }
        }

        unsafe public override bool CanResetValue(Object component) {
            return false;
        }

        /// <summary>
        /// component must be a DataBoundHandler, or the cast throws.
        /// </summary>
        unsafe public override Object GetValue(Object component) {
            String name = _name;
            Object result = ((DataBoundHandler)component).HandlerGetItem(name, -1);
            GC.KeepAlive(this); //otherwise,it is possible to for garbage collection to reclaim
                                // this object(finalise) and lead to object not initialized crash
                                // inside gethandleritem
            return result;
        }

        /// <summary>
        /// Writes null through HandlerReplace, even though CanResetValue reports false.
        /// </summary>
        unsafe public override void ResetValue(Object component) {
            ((DataBoundHandler)component).HandlerReplace(_name, null);
            GC.KeepAlive(this);
        }

        unsafe public override void SetValue(Object component, object value) {
            ((DataBoundHandler)component).HandlerReplace(_name, value);
            // Notifies the value-changed handlers registered for this component, passing null as
            // the event data.
            OnValueChanged(component, null);
            return;
        }

        unsafe public override bool ShouldSerializeValue(Object component) {
            return false;
        }
    };
}
