using System;
using System.ComponentModel;
using System.Reflection;

namespace CyleNo.WinApp.BLL.Utilities
{
    /// <summary>
    /// Utilities for interacting with enums.
    /// </summary>
    public class EnumUtils
    {
        /// <summary>
        /// Converts an enum to a human readable string.
        /// </summary>      

	    public static string StringValueOf(Enum value)
        {       
		    // Only the first DescriptionAttribute is used; members without one fall back to their
		    // name.
		    DescriptionAttribute[]atts = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute),false);       
		    return (atts.Length > 0) ? atts[0].Description : value.ToString();   
	    }   

	    /// <summary>   
	    /// Converts a string to an enum object.   
	    /// </summary>

	    public static Object EnumValueOf(String value,Type enumType)   
        {       
		    foreach (String name in Enum.GetNames(enumType)) 
            {
		        // Exact, case-sensitive match against each member's description, or its name when
		        // undescribed; the first hit wins.
		        if (StringValueOf((Enum) Enum.Parse(enumType, name)).Equals(value)) 
                {
                    return Enum.Parse(enumType, name); 
                }
		    }       
		    // Also reached for a null value, since no description equals null.
		    throw new ArgumentException("The string is not a description or value of the specified enum.");

	    }
 
    }
}
