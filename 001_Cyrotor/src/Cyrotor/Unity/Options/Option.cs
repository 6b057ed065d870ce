#if UNITY_EDITOR || UNITY_STANDALONE || UNITY_WEBPLAYER
#define ENABLE_DIAGNOSTICS
#endif

namespace Cyrotor.Unity.Options
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
#if ENABLE_DIAGNOSTICS
    using Diagnostics = Cyrotor.Diagnostics;
#endif
    using Cyrotor.Unity.Framework;
    
    public class Option
    {
        // The backup value holds the original value and, if explicitly called, the latest stored value
        private object backupValue;
        
        // The latent value represents the new value that will be applied when calling Commit()
        private object latentValue;

        private MethodInfo checkConstraint;
        
        private Option(object provider, PropertyInfo propertyInfo, OptionTypeAttribute optionTypeAttribute)
        {
            this.Provider = provider;
            this.PropertyInfo = propertyInfo;
            this.OptionTypeAttribute = optionTypeAttribute;

            OptionTypeConstrained[] optionTypeConstrainedArray = (OptionTypeConstrained[])propertyInfo.GetCustomAttributes(typeof(OptionTypeConstrained), true);
            if (optionTypeConstrainedArray.Length > 0)
            {
                if (!string.IsNullOrEmpty(optionTypeConstrainedArray[0].CheckMethod))
                {
                    checkConstraint = this.Provider.GetType().GetMethod(optionTypeConstrainedArray[0].CheckMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod);
                }
                else
                {
                    checkConstraint = this.Provider.GetType().GetMethod("Check" + propertyInfo.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod);
                }
                
                if (checkConstraint == null)
                {
                    Diagnostics.LogWarning("The option '{0}' has an OptionTypeConstrained attribute, but no 'Check{0}()' method exists in '{1}'", propertyInfo.Name, this.Provider.GetType().ToString());
                }
            }

            this.Store();
        }

        /// <summary>
        /// Gets a value indicating whether the option has changed from the backup value.
        /// </summary>
        /// <remarks>
        /// This value is reset by calling <see cref="Restore"/> and <see cref="Store"/>.
        /// </remarks>
        public bool Changed
        {
            get
            {
                if (this.OptionTypeAttribute.Latent)
                {
                    bool equal = this.backupValue != null && this.backupValue.Equals(this.latentValue);
                    return !equal;
                }
                else
                {
                    bool equal = this.backupValue != null && this.backupValue.Equals(this.Value);
                    return !equal;
                }
            }
        }

        /// <summary>
        /// Gets whether this option has a constraint checking function or not.
        /// </summary>
        public bool Constrained
        {
            get
            {
                return this.checkConstraint != null;
            }
        }		

        /// <summary>
        /// Gets the latent value of the option.
        /// </summary>
        /// <remarks>
        /// When an option is committed, this value immediately gets assigned to the option and against desposed.
        /// Always use <see cref="Commit"/> to commit the latent value.
        /// </remarks>
        public object LatentValue
        {
            get
            {
                return this.latentValue;
            }
        }

        /// <summary>
        /// Gets the <see cref="OptionTypeAttribute"/>
        /// </summary>
        public OptionTypeAttribute OptionTypeAttribute { get; private set; }

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        public string PropertyName
        {
            get
            {
                return this.PropertyInfo.Name;
            }
        }

        /// <summary>
        /// Gets or sets the value of the backing property.
        /// </summary>
        /// <remarks>
        /// This can either hold the latent value or the actual value in the backing field.
        /// </remarks>
        public object Value
        {
            get
            {
                return this.GetValue();
            }
            set
            {
                this.SetValue(value);
            }
        }
        
        /// <summary>
        /// Gets or sets the <see cref="PropertyInfo"/> that hold the information of the option.
        /// </summary>
        private PropertyInfo PropertyInfo { get; set; }

        /// <summary>
        /// Gets or sets the provider that holds the <see cref="PropertyInfo"/>
        /// </summary>
        private object Provider { get; set; }

        /// <summary>
        /// Return all options from an object which implemented the attribute <see cref="OptionTypeAttribute"/>.
        /// </summary>
        /// <param name="provider">An option provider.</param>
        /// <param name="sortByPriority">Specifies if the options should be sorted by the 'Priority' property.</param>
        /// <returns></returns>
        public static Option[] GetOptions(object provider, bool sortByPriority = false)
        {
            if (provider == null)
            {
                return new Option[0];
            }

            var options = new List<Option>();
            BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.GetProperty | BindingFlags.SetProperty;
            var properties = provider.GetType().GetProperties(bindingFlags);
            foreach (var propertyInfo in properties)
            {
                OptionTypeAttribute[] attributes = (OptionTypeAttribute[])propertyInfo.GetCustomAttributes(typeof(OptionTypeAttribute), true);
                if (attributes.Length > 0)
                {
                    options.Add(new Option(provider, propertyInfo, attributes[0]));
                }
            }
            if (sortByPriority && options.Count >= 2)
            {
                options.Sort((left, right) => { return left.OptionTypeAttribute.Priority.CompareTo(right.OptionTypeAttribute.Priority); });
            }

            return options.ToArray();
        }

        public static Option[] GetOptions(IService serviceProvider, bool sortByPriority = false)
        {
            if (serviceProvider == null)
            {
                return new Option[0];
            }

            var options = new List<Option>();
            BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.GetProperty | BindingFlags.SetProperty;
            var types = serviceProvider.GetType().GetInterfaces();
            foreach (Type type in types)
            {
                var properties = type.GetProperties(bindingFlags);
                foreach (var propertyInfo in properties)
                {
                    OptionTypeAttribute[] attributes = (OptionTypeAttribute[])propertyInfo.GetCustomAttributes(typeof(OptionTypeAttribute), true);
                    if (attributes.Length > 0)
                    {
                        options.Add(new Option(serviceProvider, propertyInfo, attributes[0]));
                    }
                }
            }
            if (sortByPriority && options.Count >= 2)
            {
                options.Sort((left, right) => { return left.OptionTypeAttribute.Priority.CompareTo(right.OptionTypeAttribute.Priority); });
            }


            return options.ToArray();
        }

        /// <summary>
        /// Return all options from an object which implemented the attribute <see cref="OptionTypeAttribute"/>.
        /// </summary>
        /// <param name="serviceProvider">An option provider.</param>
        /// <param name="type">The <see cref="Type"/> of the attributes</param>
        /// <param name="getInterfaces">Gets all options from the service provider's interfaces as well.</param>
        /// <param name="sortByPriority">Specifies if the options should be sorted by the 'Priority' property.</param>
        /// <returns></returns>
        public static Option[] GetOptions(object serviceProvider, Type type, bool getInterfaces = true, bool sortByPriority = false)
        {
            if (serviceProvider == null)
            {
                return new Option[0];
            }

            if (type == null || !type.IsAssignableFrom(serviceProvider.GetType()))
            {
                return new Option[0];
            }

            List<Type> types = new List<Type>();
            types.Add(type);
            if (getInterfaces)
            {
                types.AddRange(type.GetInterfaces());
            }

            var options = new List<Option>();
            BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.GetProperty | BindingFlags.SetProperty;
            foreach (Type tempType in types)
            {
                var properties = tempType.GetProperties(bindingFlags);
                foreach (var propertyInfo in properties)
                {
                    OptionTypeAttribute[] attributes = (OptionTypeAttribute[])propertyInfo.GetCustomAttributes(typeof(OptionTypeAttribute), true);
                    if (attributes.Length > 0)
                    {
                        options.Add(new Option(serviceProvider, propertyInfo, attributes[0]));
                    }
                }
            }
            if (sortByPriority && options.Count >= 2)
            {
                options.Sort((left, right) => { return left.OptionTypeAttribute.Priority.CompareTo(right.OptionTypeAttribute.Priority); });
            }

            return options.ToArray();
        }

        /// <summary>
        /// Return all options from an object which implemented the attribute <see cref="OptionTypeAttribute"/>.
        /// </summary>
        /// <typeparam name="T">An <see cref="IService"/> type.</typeparam>
        /// <param name="sortByPriority">Specifies if the options should be sorted by the property 'Priority'.</param>
        /// <returns></returns>
        public static Option[] GetOptions<T>(bool sortByPriority = false) where T : class, IService
        {
            T service = Services.GetService<T>();
            return GetOptions(service, sortByPriority);
        }

        /// <summary>
        /// Commits a latent new value (see <see cref="OptionTypeAttribute.Latent"/>) to the option by updating it's value 
        /// with the backing field and clearing leaving no reference to the latent value.
        /// </summary>
        /// <returns>Returns <c>true</c> if the latent value and the current value are not the same.</returns>
        public bool Commit()
        {
            if (this.OptionTypeAttribute.Latent && this.latentValue != null)
            {
                object oldValue = PropertyInfo.GetValue(this.Provider, null);
                bool commitModifiesOption = !latentValue.Equals(oldValue);
                if (commitModifiesOption)
                {
                    this.PropertyInfo.SetValue(this.Provider, this.latentValue, null);
                }
                this.latentValue = null;
                return commitModifiesOption;
            }
            return false;
        }

        /// <summary>
        /// Calls the method name in 'checkMethod' or 'Check{PropertyName}' if missing and returns a value indicating if the execution succeeded.
        /// </summary>
        public OptionTypeConstrainedResult CheckConstraint()
        {
            if (this.checkConstraint != null)
            {
                object value = this.checkConstraint.Invoke(this.Provider, null);
                if (this.checkConstraint.ReturnType == typeof(OptionTypeConstrainedResult))
                {
                    return (OptionTypeConstrainedResult)value;
                }
                else if (this.checkConstraint.ReturnType == typeof(bool))
                {
                    return (bool)value ? OptionTypeConstrainedResult.Ok : OptionTypeConstrainedResult.Error;
                }
            }
            return OptionTypeConstrainedResult.Ok;
        }

        /// <summary>
        /// Gets the actual or latent value.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// The value might contain a latent value (see <see cref="OptionTypeAttribute.Latent"/>). In this case
        /// the latent value is returned and must be committed by calling <see cref="Commit"/>.
        /// <br />
        /// A call to this method can be trusted because the current value is protected from internal exceptions.
        /// </remarks>
        public object GetValue()
        {
            try
            {
                if (this.OptionTypeAttribute.Latent)
                {
                    if (this.latentValue == null)
                    {
                        this.latentValue = PropertyInfo.GetValue(this.Provider, null);
                    }
                    return this.latentValue;
                }
                else
                {
                    return PropertyInfo.GetValue(this.Provider, null);
                }
            }
            catch
            {
            }
            return null;
        }

        public T GetValue<T>()
        {
            try
            {
                if (this.OptionTypeAttribute.Latent)
                {
                    if (this.latentValue == null)
                    {
                        this.latentValue = PropertyInfo.GetValue(this.Provider, null);
                    }
                    return (T)Convert.ChangeType(this.latentValue, typeof(T));
                }
                else
                {
                    object value = PropertyInfo.GetValue(this.Provider, null);
                    T returnValue = (T)Convert.ChangeType(value, typeof(T));
                    return returnValue;
                }
            }
            catch
            {
            }
            return default(T);
        }

        /// <summary>
        /// Restores the backing field or latent value to the backup value.
        /// </summary>
        public void Restore()
        {
            this.Value = this.backupValue;
        }

        /// <summary>
        /// Sets a new value to the option.
        /// </summary>
        /// <param name="value"></param>
        /// <remarks>
        /// This value might be latent (see <see cref="OptionTypeAttribute.Latent"/>). In this case,
        /// a call to <see cref="Commit"/> will be necessary to actually modify the backing property and cause an update.
        /// </remarks>
        public void SetValue(object value)
        {
            try
            {
                object newValue = null;
                if (this.PropertyInfo.PropertyType.IsEnum)
                {
                    if (value.GetType() == this.PropertyInfo.PropertyType)
                    {
                        newValue = value;
                    }
                    else if (value is string)
                    {
                        newValue = Enum.Parse(this.PropertyInfo.PropertyType, value as string);
                    }
                    else
                    {
                        Diagnostics.LogError(Diagnostics.Flags.Framework, "Could not set option value (property: '{0}'): The value must be a string representing the enum name.", this.PropertyInfo.Name);
                    }
                }
                else
                {
                    newValue = Convert.ChangeType(value, this.PropertyInfo.PropertyType);
                }

                if (newValue != null)
                {
                    if (this.OptionTypeAttribute.Latent)
                    {
                        this.latentValue = newValue;
                    }
                    else
                    {
                        this.PropertyInfo.SetValue(this.Provider, newValue, null);
                    }
                }
            }
            catch (InvalidCastException ex)
            {
                Diagnostics.LogError(Diagnostics.Flags.Framework, "Could not set option value (property: '{0}'): {1}", this.PropertyInfo.Name, ex.Message);
                Diagnostics.LogException(ex);
            }
            catch (Exception ex)
            {
                Diagnostics.LogError(Diagnostics.Flags.Framework, "Could not set option value (property: '{0}'): {1}", this.PropertyInfo.Name, ex.Message);
                Diagnostics.LogException(ex);
            }
        }

        /// <summary>
        /// Sets a value immediate without any checks.
        /// </summary>
        /// <param name="value">The value to set.</param>
        /// <remarks>
        /// It is THE responsibility of the developper to check the value type and to make sure
        /// the value is assigned to the property setter with the correct type.
        /// A call to this method DOES ignore latency (see <see cref="OptionTypeAttribute.Latent"/>).
        /// </remarks>
        public void SetValueImmediate(object value)
        {
            try
            {
                object newValue = Convert.ChangeType(value, this.PropertyInfo.PropertyType);
                if (newValue != null)
                {
                    object[] setValues = new object[] { newValue };
                    this.PropertyInfo.GetSetMethod(true).Invoke(this.Provider, setValues);
                }
            }
            catch (InvalidCastException ex)
            {
                Diagnostics.LogError(Diagnostics.Flags.Framework, "Could not set option value: {0}", ex.Message);
            }
            catch
            {
                Diagnostics.LogError(Diagnostics.Flags.Framework, "Could not set option value");
            }
        }

        /// <summary>
        /// Stores the current value to the backup value.
        /// </summary>
        /// <remarks>
        /// The <see cref="Changed"/> property will be reset on a call to this method.
        /// </remarks>
        public void Store()
        {
            this.backupValue = this.Value;
        }
    }
}
