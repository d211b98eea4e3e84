/*
 * Collects the IL keywords of this class by reflection whenever an instance is constructed.
 * InitializeIlKeywordsList scans the public static properties marked with IlKeywordAttribute and
 * stores their string values in m_IlKeywordsList; with the properties shown, the list holds only
 * RestServiceDataTransfer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MiriRa.Translation;

namespace MiriRa.DataTransfer
{
  public class DataTransferIlKeywordProviderService
  {
    #region Constants

    public const string REST_SERVICE_DATA_TRANSFER = "RestServiceDataTransfer";
    public const string SOAP_SERVICE_DATA_TRANSFER = "SoapServiceDataTransfer";

    #endregion

    #region Constructors

    public DataTransferIlKeywordProviderService()
    {
      InitializeIlKeywordsList();
    }

    #endregion

    #region Properties

    [IlKeyword]
    public static string RestServiceDataTransfer
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return REST_SERVICE_DATA_TRANSFER; }
    }

    #endregion

    #region Methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void InitializeIlKeywordsList()
    {
      this.m_IlKeywordsList = new List<string>();

      foreach (var property in GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.GetProperty))
      {
        if (System.Attribute.IsDefined(property, typeof (IlKeywordAttribute)))
        {
          // Static properties are read with a null target. A property returning null would throw
          // here on ToString.
          this.m_IlKeywordsList.Add(property.GetValue(null, null).ToString());
        }
      }
    }

    #endregion

    #region Fields

    private List<string> m_IlKeywordsList;

    #endregion
  }
}
