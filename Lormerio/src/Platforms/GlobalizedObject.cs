namespace Lormerio.Platforms
{
	using System;
	using System.ComponentModel;
	using System.Resources;
	using System.Runtime.InteropServices;

	/// <summary>
	/// This base class implements ICustomTypedescriptor and controls which properties of the object
	/// are shown, and whether they are editable, in the property grid.
	/// </summary>
	[ComVisible(false)]
	public class GlobalizedObject : ICustomTypeDescriptor
	{
		/// <summary>
		/// Override this in derived config objects to decide when an individual property
		/// should be Enabled in the property grid.
		/// </summary>
		/// <param name="pd">Property description to be evaluated.</param>
		/// <returns>Returns true if the property is to be shown in the property grid.</returns>
		public virtual bool IsPropertyEnabled( PropertyDescriptor pd )
		{ return true; }

		/// <summary>
		/// /// Override this in derived config objects to decide when an individual property
		/// should be visivle in the property grid.
		/// </summary>
		/// <param name="pd">Property description to be evaluated.</param>
		/// <returns>Returns true if the property is to be shown in the property grid.</returns>
		public virtual bool IsPropertyVisible( PropertyDescriptor pd )
		{ return true; }

		/// <summary>
		/// Override this in derived config objects to indicate that the property
		/// belongs to a WiPort device
		/// </summary>
		/// <returns>Returns true if the property belongs to a WiPort device</returns>
		public virtual bool IsWiPort()
		{ return false; }

		/// <summary>
		/// reorderList returns an ArrayList of properties that are to be used by the calling layer.  The default implmentation
		/// returns the first parameter.
		/// Override this in the derived class to add new PropertyDescriptor objects returned by GetProperties which are created by 
		/// instantiating new objects of type PropertyDescriptor.
		/// These new PropertyDescriptor object instances should be added to the first parameter (pd).  Property sort 
		/// order should be handled in this same code block.
		/// Call the base method from within the derived method implmentation to assure any higher order objects have a chance to modify
		/// the property list.
		/// </summary>
		/// <param name="pd"> Unsorted Array List of property descriptors.</param>
		/// <returns>
		/// Returns an ArrayList of property descriptors to be added or removed from property grid.
		/// </returns>
		public virtual PropertyDescriptorCollection reorderList( PropertyDescriptorCollection pdc )
		{
			// Overrides that add or reorder descriptors must return the collection; whatever is
			// returned here is the final list handed to the property grid.
			return pdc;
		}

		#region ICustomTypeDescriptor methods that need to be modified to support globalization

		/// <summary>
		/// GetConverter(void) override example.  This override can be part of any derived classes that need to use a custom type converter to determine
		/// how their individual properties should be displayed.
		/// </summary>
		/// <returns>
		/// The type converter was used by the derived config class.
		/// </returns>
		public TypeConverter GetConverter()
		{
			// The true argument asks TypeDescriptor to bypass custom type description, so this
			// call does not come back into this ICustomTypeDescriptor implementation and recurse.
			return TypeDescriptor.GetConverter( this, true );
		}

		/// <overloads> Governs how the events of a device are accessed to determine constraints </overloads>
		/// <summary>
		/// GetEvents(Attribute[]) override. Called to retrieve the event properties of an object.
		/// </summary>
		/// <param name="attributes"> Used to filter the returned event identifiers.</param>
		/// <returns>
		/// Returns a collection of EventDescriptor objects representing the filtered events of a component, or the empty collection 
		/// if no events are available for the object.
		/// </returns>
		public EventDescriptorCollection GetEvents( Attribute[] attributes )
		{
			// The true argument bypasses this object's own descriptor; without it TypeDescriptor
			// would call GetEvents here again and loop.
			return TypeDescriptor.GetEvents( this, attributes, true );
		}

		/// <summary>
		/// GetEvents(void) override. Called to retrieve the events of a component.
		/// </summary>
		/// <returns>
		/// Returns a collection of EventDescriptor objects representing the events of a component, or the empty collection 
		/// if no events are available for the object.
		/// </returns>
		public EventDescriptorCollection GetEvents()
		{
			// Same no-custom-descriptor lookup as the filtered overload, for the same reason.
			return TypeDescriptor.GetEvents( this, true );
		}

		/// <summary>
		/// Called to retrieve the name of the component instance, or a null reference 
		/// (Nothing in Visual Basic) if the component does not have a name.
		/// </summary>
		/// <returns>
		/// A value that indicates the name of the component, or a null reference
		/// (Nothing in Visual Basic) if the component does not have a name.
		/// </returns>
		public string GetComponentName()
		{
			// Uses the no-custom-descriptor path so the name comes from the component itself
			// rather than from this override.
			return TypeDescriptor.GetComponentName( this, true );
		}

		/// <summary>
		/// Returns an object representing the owner of the specified property.
		/// </summary>
		/// <param name="pd">
		/// A PropertyDescriptor that represents the property whose owner is to be located.
		/// </param>
		/// <returns>
		/// An Object that is the instance of the component that the associated property descriptor belongs to. 
		/// In this default implementation, the object that is the instance of the component will be the current object instance.
		/// </returns>
		public object GetPropertyOwner( PropertyDescriptor pd )
		{
			// Every descriptor built in GetBrowsablePropertyDescriptors wraps a property of this
			// instance, so this object is always reported as the owner.
			return this;
		}

		/// <summary>
		/// Returns a collection of attributes for the description grid.
		/// </summary>
		/// <returns>
		/// Returns a collection of attributes for the description grid.
		/// </returns>
		public AttributeCollection GetAttributes()
		{
			// Class-level attributes come from the real type; only the property list is altered by
			// this class.
			return TypeDescriptor.GetAttributes( this, true );
		}

		/// <overloads> Properties ..</overloads>
		/// <summary>
		/// Returns a collection of PropertyDescriptor objects (filtered using the attributes parameter)
		/// that represent the properties for this instance of a component (see abstract System.ComponentModel 
		/// class TypeDescriptor interface and derived class descriptions for more information on the PropertyDescriptorCollection).
		/// </summary>
		/// <param name="attributes"> 
		/// An array of attributes used as a filter, with a Browsable attribute as the default. Only the properties that match
		/// all the given attributes, or have a matching default, are returned. If an empty array is given, it is treated as 
		/// an array with one value: <code> new Attribute[] { Type.Browsable.Yes }; </code>
		/// This can also be a null reference (Nothing in Visual Basic), in which case no filtering is required.
		/// </param>
		/// <returns>
		/// A PropertyDescriptorCollection with the properties that match the specified attributes.
		/// </returns>
		public PropertyDescriptorCollection GetProperties( Attribute[] attributes )
		{
			// The attribute filter is applied first, by TypeDescriptor, and the visibility filter
			// runs afterwards on what remains.
			return GetBrowsablePropertyDescriptors( TypeDescriptor.GetProperties( this,
				attributes, true ) );
		}

		/// <summary>
		/// Returns a collection of PropertyDescriptor objects that represent the properties for this component instance. 
		/// </summary>
		/// <returns>
		/// A PropertyDescriptorCollection with the properties of a specified component.
		/// </returns>
		public PropertyDescriptorCollection GetProperties()
		{
			// The unfiltered overload still passes through the visibility and read-only filter, so
			// every caller sees the same rules.
			return GetBrowsablePropertyDescriptors( TypeDescriptor.GetProperties(
				this, true ) );
		}

		/// <summary>
		/// Returns an editor of the specified type for this instance of a component. This method expects the 
		/// calling code to provide an editor of the expected base type and is normally used when a class has a type 
		/// conversion but the class or container also has a powerful editor that can offer more value to the user.
		/// </summary>
		/// <param name="editorBaseType">
		/// A Type that represents the editor that you wish to have returned.
		/// </param>
		/// <returns>
		/// An editor of the given type, or a null reference (Nothing in Visual Basic) if there is no editor for that component.
		/// </returns>
		public object GetEditor( Type editorBaseType )
		{
			// Editor lookup skips the custom descriptor and uses the normal editor attributes of
			// the type.
			return TypeDescriptor.GetEditor( this, editorBaseType, true );
		}

		/// <summary>
		/// Returns the default property (the default property is the one that is displayed in the property grid) 
		/// of the current instance of a component.
		/// </summary>
		/// <returns>
		/// A PropertyDescriptor that represents the default property, or a null reference (Nothing in Visual Basic) if the component does not have any properties.
		/// </returns>
		public PropertyDescriptor GetDefaultProperty()
		{
			return TypeDescriptor.GetDefaultProperty( this, true );
		}

		/// <summary>
		/// Returns the default event (discovered with GetEvents()) of the current instance of a component.
		/// </summary>
		/// <returns>
		/// An EventDescriptor that represents the default event, or a null reference (Nothing in Visual Basic) if the component does not have any events.
		/// </returns>
		public EventDescriptor GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent( this, true );
		}

		/// <summary>
		/// Returns the fully qualified name of the class of this component.
		/// </summary>
		/// <returns>
		/// A String with the fully qualified name of the class of this component.
		/// </returns>
		public string GetClassName()
		{
			return TypeDescriptor.GetClassName( this, true );
		}

		/// <summary>
		/// This method returns the old PropertyDescriptorCollection filtered by everything except the 
		/// Browsable Property (The Browsable PropertyDescriptor is what is used to determine whether
		/// or not a property is to be displayed in the Property Grid).  This filter is hardwired and cannot
		/// be changed because property visibility is better controlled at a higher layer.  The IsPropertyVisible 
		/// method is used to determine whether or not a given property is visible. The overridable ReorderList
		/// method provides the capability to rearrange properties at runtime, or to add new properties at runtime.
		/// </summary>
		/// <param name="oldprops">PropertyDescriptorCollection of existing properties to be 
		/// filtered before being returned to the layer making the call for a list of properties.</param>
		/// <returns>PropertyDescriptorCollection - returns only the Browsable properties.</returns>
		public PropertyDescriptorCollection GetBrowsablePropertyDescriptors( PropertyDescriptorCollection oldprops )
		{
			// A collection of properties to be filled: 
			PropertyDescriptorCollection newprops =
				new PropertyDescriptorCollection( null );
			// Iterate through the old properties and fill the new properties: 
			System.Collections.IEnumerator enumerator = oldprops.GetEnumerator();
			// Each descriptor is wrapped in turn; the order of the source collection is kept until
			// reorderList changes it.
			while ( enumerator.MoveNext() != false )
			{
				// Get the current property descriptor: 
				PropertyDescriptor pd =
					( PropertyDescriptor ) enumerator.Current;
				// The owning Device is found again for every property, because each
				// CustomPropertyDescriptor is given its own reference to it.
				Device	owningDevice;

				// Create a new property descriptor with the same functionality to
				// attach to our intercepted object.
				if ( typeof( Lormerio.Platforms.CobOS.XPort.EmailRecipient ).IsInstanceOfType( this ) )
					owningDevice = ( (Lormerio.Platforms.CobOS.XPort.EmailRecipient) this ).m_device;
				else if ( typeof( Lormerio.Platforms.CobOS.XPort.EmailTrigger ).IsInstanceOfType( this ) )
					owningDevice = ( (Lormerio.Platforms.CobOS.XPort.EmailTrigger) this ).m_device;
				else if ( typeof( Lormerio.Platforms.CobOS.XPort.WiPortDevice.ConfigurablePin ).IsInstanceOfType( this ) )
					owningDevice = ( (Lormerio.Platforms.CobOS.XPort.WiPortDevice.ConfigurablePin) this ).m_device;
				else if ( typeof( Lormerio.Net.HostListEntry ).IsInstanceOfType( this ) )
					owningDevice = ( (Lormerio.Net.HostListEntry) this ).m_device;
				else if ( typeof( Lormerio.Platforms.CobOS.Port ).IsInstanceOfType( this ) )
					owningDevice = ( (Lormerio.Platforms.CobOS.Port) this ).m_device;
				else if ( typeof( Device ).IsInstanceOfType( this ) )
					owningDevice = (Device) this;
				else
					owningDevice = null;

				// The wrapper is built for every property, including hidden ones; only the visible
				// ones are added below.
				CustomPropertyDescriptor cpd =
					new CustomPropertyDescriptor( pd, owningDevice );
				// The WiPort flag is set on the wrapper for every property, taken from this
				// object's IsWiPort override.
				cpd.m_IsWiPort = IsWiPort();

				// If this property descriptor is browsable for the caller: 
				if ( this.IsPropertyVisible( pd ) )
				{
					// IsPropertyEnabled is consulted only for visible properties; a disabled
					// property stays visible but is shown read-only.
					cpd.m_readonly = !IsPropertyEnabled( pd );
					newprops.Add( cpd ); // Add it to the property collection: 
				}
			}
			// Filtering happens before reorderList, so overrides only see the visible properties
			// and can add new ones after filtering.
			return reorderList( newprops );
		}
		#endregion
	}
}
