/*
 * Publishes the fixed set of keyword strings used by the process layer, plus a mapping from
 * expression operators to those keywords. Each keyword is a public static read-only property. The
 * constructor runs InitializeKeywords, which reflects over the runtime type and stores the value
 * of every property marked with IlKeyword in the keywords list that the Keywords override returns.
 * Unmarked properties and the constants can still be read by name, but they never enter that list.
 * GetOperatorKeyword is static and does not use the list: it switches on an OperatorType and
 * returns one of the property values, with a flag that folds optional operators onto their plain
 * forms.
 */
using Renravel.Common;
using MiriRa.Expression;
using MiriRa.Translation;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MiriRa.Process
{
    /// <summary>
    /// Derives from IlKeywordProviderService and supplies its Keywords override. The only instance
    /// state is the keywords list, so each instance repeats the reflection scan in its constructor,
    /// and two instances never share a list.
    /// </summary>
    public class ProcessIlKeywordProviderService : IlKeywordProviderService
    {
        /// <summary>
        /// The nine constants are read through properties further down that return them. The
        /// reflection scan looks at properties and not fields, so a constant reaches Keywords only
        /// through such a property, and each of these nine has one marked with IlKeyword.
        /// </summary>
        public const string DERIVED_PROCESS = "DerivedProcess";
        public const string EXTERNAL_PROCESS_CLIENT = "ExternalProcessClient";
        public const string RENRAVEL_REST_SERVICE_PROCESS = "RenravelRestServiceProcess";
        public const string RENRAVEL_SOAP_SERVICE_PROCESS = "RenravelSoapServiceProcess";
        public const string PROCESS = "Process";
        public const string REST_SERVICE_PROCESS = "RestServiceProcess";
        public const string SERVICE_PROCESS = "ServiceProcess";
        public const string SOAP_SERVICE_PROCESS = "SoapServiceProcess";
        public const string VIEW_PROCESS = "ViewProcess";

        /// <summary>
        /// Filled by InitializeKeywords and returned as is by Keywords. It is null until the
        /// constructor has run that method. Because it is a List, a value returned by two marked
        /// properties would be stored twice.
        /// </summary>
        private List<string> keywords;

        /// <summary>
        /// Every keyword below follows this pattern: the getter returns a constant string, and only
        /// the IlKeyword attribute decides whether InitializeKeywords adds that string to the list.
        /// A new keyword must be a public static property with the attribute; a private, instance
        /// or field member is not picked up by the scan.
        /// </summary>
        [IlKeyword]
        public static string BusinessProcess
        {
            get { return "BusinessProcess"; }
        }

        [IlKeyword]
        public static string OrderBy
        {
            get { return "OrderBy"; }
        }

        [IlKeyword]
        public static string DynamicOrderBy
        {
            get { return "DynamicOrderBy"; }
        }  

        [IlKeyword]
        public static string Display
        {
            get { return "Display"; }
        }

        [IlKeyword]
        public static string ProcessResult
        {
            get { return "ProcessResult"; }
        }

        [IlKeyword]
        public static string ConvertToUiString
        {
            get { return "ConvertToUiString"; }
        }

        [IlKeyword]
        public static string GetEnumDescription
        {
            get { return "GetEnumDescription"; }
        }

        [IlKeyword]
        public static string GetEnumProperty
        {
            get { return "GetEnumProperty"; }
        }

        [IlKeyword]
        public static string ConvertToIdString
        {
            get { return "ConvertToIdString"; }
        }

        [IlKeyword]
        public static string ConvertEventDetail
        {
            get { return "ConvertEventDetail"; }
        }

        [IlKeyword]
        public static string UiEvent
        {
            get { return "UiEvent"; }
        }

        [IlKeyword]
        public static string RetrieveInputParameter
        {
            get { return "RetrieveInputParameter"; }
        }

        /// <summary>
        /// OptionDetail, Options and Option carry no IlKeyword attribute, so their values are not
        /// in Keywords even though callers can read them by name. Adding the attribute would put
        /// them in the list the next time an instance is constructed.
        /// </summary>
        public static string OptionDetail
        {
            get { return "OptionDetail"; }
        }

        public static string Options
        {
            get { return "Options"; }
        }

        public static string Option
        {
            get { return "Option"; }
        }

        [IlKeyword]
        public static string Id
        {
            get { return "Id"; }
        }

        [IlKeyword]
        public static string IsMissing
        {
            get { return "IsMissing"; }
        }

        [IlKeyword]
        public static string IsNotMissing
        {
            get { return "IsNotMissing"; }
        }

        /// <summary>
        /// IsA and IsNotA are also unmarked, so they stay out of the keyword list and are reachable
        /// only through these properties.
        /// </summary>
        public static string IsA
        {
            get { return "IsA"; }
        }

        public static string IsNotA
        {
            get { return "IsNotA"; }
        }

        [IlKeyword]
        public static string Add
        {
            get { return "Add"; }
        }

        [IlKeyword]
        public static string RedoProcess
        {
            get { return "RedoProcess"; }
        }

        [IlKeyword]
        public static string ReversalProcess
        {
            get { return "ReversalProcess"; }
        }

        [IlKeyword]
        public static string ReversalProcessOutputs
        {
            get { return "ReversalProcessOutputs"; }
        }

        [IlKeyword]
        public static string Sum
        {
            get { return "Sum"; }
        }

        [IlKeyword]
        public static string GetPropertyChanges
        {
            get { return "GetPropertyChanges"; }
        }

        [IlKeyword]
        public static string Count
        {
            get { return "Count"; }
        }

        [IlKeyword]
        public static string RawDate
        {
            get { return "RawDate"; }
        }

        [IlKeyword]
        public static string Value
        {
            get { return "Value"; }
        }

        /// <summary>
        /// The comparison names come in families: a plain form, an Optional form, and for many of
        /// them a Nullable form. GetOperatorKeyword returns the plain and Optional forms, and
        /// NullableEquals for optional equality. NullableNotEquals and the four Nullable ordering
        /// properties are not returned by it and reach callers only by name or through Keywords.
        /// </summary>
        [IlKeyword]
        public static string IsNotEqualTo
        {
            get { return "IsNotEqualTo"; }
        }

        [IlKeyword]
        public static string IsNotEqualToOptional
        {
            get { return "IsNotEqualToOptional"; }
        }

        [IlKeyword]
        public static string NullableGreaterThan
        {
            get { return "NullableGreaterThan"; }
        }

        [IlKeyword]
        public static string IsGreaterThan
        {
            get { return "IsGreaterThan"; }
        }

        [IlKeyword]
        public static string IsGreaterThanOptional
        {
            get { return "IsGreaterThanOptional"; }
        }

        [IlKeyword]
        public static string IsGreaterThanOrEqualTo
        {
            get { return "IsGreaterThanOrEqualTo"; }
        }

        [IlKeyword]
        public static string NullableGreaterThanOrEqualTo
        {
            get { return "NullableGreaterThanOrEqualTo"; }
        }

        [IlKeyword]
        public static string IsGreaterThanOrEqualToOptional
        {
            get { return "IsGreaterThanOrEqualToOptional"; }
        }

        [IlKeyword]
        public static string IsLessThan
        {
            get { return "IsLessThan"; }
        }

        [IlKeyword]
        public static string NullableLessThan
        {
            get { return "NullableLessThan"; }
        }

        [IlKeyword]
        public static string IsLessThanOptional
        {
            get { return "IsLessThanOptional"; }
        }

        [IlKeyword]
        public static string IsLessThanOrEqualTo
        {
            get { return "IsLessThanOrEqualTo"; }
        }

        [IlKeyword]
        public static string NullableLessThanOrEqualTo
        {
            get { return "NullableLessThanOrEqualTo"; }
        }

        [IlKeyword]
        public static string IsLessThanOrEqualToOptional
        {
            get { return "IsLessThanOrEqualToOptional"; }
        }

        [IlKeyword]
        public static string Today
        {
            get { return "Today"; }
        }

        [IlKeyword]
        public static string Data
        {
            get { return "Data"; }
        }

        [IlKeyword]
        public static string ComplexQuery
        {
            get { return "ComplexQuery"; }
        }

        [IlKeyword]
        public static string ExistQuery
        {
            get { return "ExistQuery"; }
        }

        /// <summary>
        /// Here the stored keyword differs from the property name: the list receives the returned
        /// strings "$$Inner$$" and "$$Outer$$" exactly, so any lookup against Keywords has to use
        /// those values and not "InnerLookup" or "OuterLookup".
        /// </summary>
        [IlKeyword]
        public static string InnerLookup
        {
            get { return "$$Inner$$"; }
        }

        [IlKeyword]
        public static string OuterLookup
        {
            get { return "$$Outer$$"; }
        }

        [IlKeyword]
        public static string MaximumNumberOfResults
        {
            get { return "MaximumNumberOfResults"; }
        }

        /// <summary>
        /// PageSize and PageNumber return dotted values, so the list holds "Paging.PageSize" and
        /// "Paging.PageNumber" rather than the bare property names.
        /// </summary>
        [IlKeyword]
        public static string PageSize
        {
            get { return "Paging.PageSize"; }
        }

        [IlKeyword]
        public static string PageNumber
        {
            get { return "Paging.PageNumber"; }
        }

        [IlKeyword]
        public static string DataGroup
        {
            get { return "DataGroup"; }
        }    

        [IlKeyword]
        public static string Else
        {
            get { return "Else"; }
        }

        [IlKeyword]
        public static string ElseIf
        {
            get { return "ElseIf"; }
        }

        [IlKeyword]
        public static string End
        {
            get { return "End"; }
        }

        [IlKeyword]
        public static string Entity
        {
            get { return "Entity"; }
        }

        [IlKeyword]
        public static string EndProcess
        {
            get { return "EndProcess"; }
        }  

        [IlKeyword]
        public static string EventRegistration
        {
            get { return "EventRegistration"; }
        }

        [IlKeyword]
        public static string ExecuteProcess
        {
            get { return "ExecuteProcess"; }
        }

        /// <summary>
        /// The value is "ExecuteAsync", not the property name "ExecuteAsynchronousEvent". Code that
        /// needs the keyword text should read the property instead of assuming the two are equal.
        /// </summary>
        [IlKeyword]
        public static string ExecuteAsynchronousEvent
        {
            get { return "ExecuteAsync"; }
        }

        [IlKeyword]
        public static string ExecutionPriority
        {
            get { return "ExecutionPriority"; }
        }

        [IlKeyword]
        public static string ExecuteEntityProcess
        {
            get { return "ExecuteEntityProcess"; }
        }

        [IlKeyword]
        public static string IsServiceEvent
        {
            get { return "IsServiceEvent"; }
        }

        [IlKeyword]
        public static string ExecuteSoapServiceProcess
        {
            get { return "ExecuteSoapServiceProcess"; }
        }

        [IlKeyword]
        public static string ExecuteDataTransferProcess
        {
            get { return "ExecuteDataTransferProcess"; }
        }

        [IlKeyword]
        public static string ExecuteRenravelSoapServiceProcess
        {
            get { return "ExecuteRenravelSoapServiceProcess"; }
        }

        [IlKeyword]
        public static string ExecuteRestServiceProcess
        {
            get { return "ExecuteRestServiceProcess"; }
        }

        [IlKeyword]
        public static string ExecuteRenravelRestServiceProcess
        {
            get { return "ExecuteRenravelRestServiceProcess"; }
        }

        [IlKeyword]
        public static string ExecuteGrpcServiceProcess
        {
            get { return "ExecuteGrpcServiceProcess"; }
        }

        [IlKeyword]
        public static string ExecuteRenravelGrpcServiceProcess
        {
            get { return "ExecuteRenravelGrpcServiceProcess"; }
        }

        [IlKeyword]
        public static string ExecuteExternalProcess
        {
            get { return "ExecuteExternalProcess"; }
        }

        [IlKeyword]
        public static string ExecuteDerivedProcess
        {
            get { return "ExecuteDerivedProcess"; }
        }

        [IlKeyword]
        public static string ExecuteDerivedDataTransferProcess
        {
            get { return "ExecuteDerivedDataTransferProcess"; }
        }

        [IlKeyword]
        public static string ExecuteElementProcess
        {
            get { return "ExecuteElementProcess"; }
        }

        [IlKeyword]
        public static string ExecuteViewProcess
        {
            get { return "ExecuteViewProcess"; }
        }

        [IlKeyword]
        public static string ExecuteReport
        {
            get { return "ExecuteReport"; }
        }

        [IlKeyword]
        public static string ForEach
        {
            get { return "ForEach"; }
        }

        [IlKeyword]
        public static string FirstItem
        {
            get { return "FirstItem"; }
        }

        [IlKeyword]
        public static string LastItem
        {
            get { return "LastItem"; }
        }

        [IlKeyword]
        public static string List
        {
            get { return "List"; }
        }

        [IlKeyword]
        public static string EntityList
        {
            get { return "EntityList"; }
        }

        [IlKeyword]
        public static string If
        {
            get { return "If"; }
        }

        [IlKeyword]
        public static string Inputs
        {
            get { return "Inputs"; }
        }

        [IlKeyword]
        public static string Outputs
        {
            get { return "Outputs"; }
        }

        [IlKeyword]
        public static string IsEqualTo
        {
            get { return "IsEqualTo"; }
        }

        [IlKeyword]
        public static string Lookup
        {
            get { return "Lookup"; }
        }

        [IlKeyword]
        public static string Test
        {
            get { return "Test"; }
        }

        [IlKeyword]
        public static string LookupType
        {
            get { return "LookupType"; }
        }

        [IlKeyword]
        public static string LookupArray
        {
            get { return "LookupArray"; }
        }

        [IlKeyword]
        public static string LookupFirstItem
        {
            get { return "LookupFirstItem"; }
        }

        /// <summary>
        /// Process and ViewProcess return class constants instead of literals, so the property
        /// value and the constant always agree, and changing a constant changes the keyword list.
        /// </summary>
        [IlKeyword]
        public static string Process
        {
            get { return PROCESS; }
        }

        [IlKeyword]
        public static string ViewProcess
        {
            get { return VIEW_PROCESS; }
        }

        [IlKeyword]
        public static string RestDataTransferProcess
        {
            get { return "RestDataTransferProcess"; }
        }

        [IlKeyword]
        public static string SoapDataTransferProcess
        {
            get { return "SoapDataTransferProcess"; }
        }

        [IlKeyword]
        public static string GrpcDataTransferProcess
        {
            get { return "GrpcDataTransferProcess"; }
        }

        [IlKeyword]
        public static string GrpcServiceEndpoint
        {
            get { return "GrpcServiceEndpoint"; }
        }

        [IlKeyword]
        public static string RestServiceEndpoint
        {
            get { return "RestServiceEndpoint"; }
        }

        [IlKeyword]
        public static string HeaderInputs
        {
            get { return "HeaderInputs"; }
        }

        [IlKeyword]
        public static string QueryInputs
        {
            get { return "QueryInputs"; }
        }

        [IlKeyword]
        public static string Category
        {
            get { return "Category"; }
        }

        [IlKeyword]
        public static string Title
        {
            get { return "Title"; }
        }

        [IlKeyword]
        public static string Method
        {
            get { return "Method"; }
        }

        [IlKeyword]
        public static string UriTemplate
        {
            get { return "UriTemplate"; }
        }

        [IlKeyword]
        public static string Namespace
        {
            get { return "Namespace"; }
        }

        [IlKeyword]
        public static string ProcessInputs
        {
            get { return "ProcessInputs"; }
        }

        [IlKeyword]
        public static string RetrievePageVersion
        {
            get { return "RetrievePageVersion"; }
        }

        [IlKeyword]
        public static string Element
        {
            get { return "Element"; }
        }

        [IlKeyword]
        public static string Empty
        {
            get { return "Empty"; }
        }

        [IlKeyword]
        public static string UiEntityList
        {
            get { return "UiEntityList"; }
        }

        [IlKeyword]
        public static string UiEntity
        {
            get { return "UiEntity"; }
        }  

        [IlKeyword]
        public static string ProcessOutputs
        {
            get { return "ProcessOutputs"; }
        }

        [IlKeyword]
        public static string Then
        {
            get { return "Then"; }
        }

        [IlKeyword]
        public static string UserInterface
        {
            get { return "UserInterface"; }
        }

        /// <summary>
        /// Var returns lowercase "var", while every other value in this class starts with an
        /// uppercase letter or a dollar sign. A case-sensitive comparison against Keywords
        /// therefore matches only the lowercase form.
        /// </summary>
        [IlKeyword]
        public static string Var
        {
            get { return "var"; }
        }

        /// <summary>
        /// The getter is declared as object, but InitializeKeywords converts each value with
        /// ToString, so the list still receives the string "EventInitiator".
        /// </summary>
        [IlKeyword]
        public static object EventInitiator
        {
            get { return "EventInitiator"; }
        }

        [IlKeyword]
        public static string Event
        {
            get { return  "Event"; }
        }

        [IlKeyword]
        public static string RetrieveHistoryAfter
        {
            get { return "RetrieveHistoryAfter"; }
        }

        [IlKeyword]
        public static string RetrieveHistoryBefore
        {
            get { return "RetrieveHistoryBefore"; }
        }

        [IlKeyword]
        public static string Schedule
        {
            get { return "Schedule"; }
        }

        [IlKeyword]
        public static string ScheduleOnEntity
        {
            get { return "ScheduleOnEntity"; }
        }

        /// <summary>
        /// These three names differ from their values: the list receives "ProcessOnView",
        /// "ProcessOnEntity" and "ExecuteAllScheduledEvents", not the property names.
        /// </summary>
        [IlKeyword]
        public static string ProcessEventOnView
        {
            get { return "ProcessOnView"; }
        }

        [IlKeyword]
        public static string ProcessEventOnEntity
        {
            get { return "ProcessOnEntity"; }
        }

        [IlKeyword]
        public static string ProcessAllEventsOnEntity
        {
            get { return "ExecuteAllScheduledEvents"; }
        }

        /// <summary>
        /// Arithmetic keywords exist in Integer, Decimal and untyped forms. GetOperatorKeyword maps
        /// the four arithmetic operators only to the untyped IncreasedBy, DecreasedBy, MultipliedBy
        /// and DividedBy, so the Integer and Decimal forms are reached only by reading these
        /// properties directly.
        /// </summary>
        [IlKeyword]
        public static string IntegerIncreasedBy
        {
            get { return "IntegerIncreasedBy"; }
        }

        [IlKeyword]
        public static string IntegerDecreasedBy
        {
            get { return "IntegerDecreasedBy"; }
        }

        [IlKeyword]
        public static string IntegerMultipliedBy
        {
            get { return "IntegerMultipliedBy"; }
        }

        [IlKeyword]
        public static string IntegerDividedBy
        {
            get { return "IntegerDividedBy"; }
        }

        [IlKeyword]
        public static string DecimalIncreasedBy
        {
            get { return "DecimalIncreasedBy"; }
        }

        [IlKeyword]
        public static string IncreasedBy
        {
            get { return "IncreasedBy"; }
        }

        [IlKeyword]
        public static string DecreasedBy
        {
            get { return "DecreasedBy"; }
        }

        [IlKeyword]
        public static string MultipliedBy
        {
            get { return "MultipliedBy"; }
        }

        [IlKeyword]
        public static string DividedBy
        {
            get { return "DividedBy"; }
        }

        [IlKeyword]
        public static string CastTo
        {
            get { return "CastTo"; }
        }

        [IlKeyword]
        public static string CaseInsensitive
        {
            get { return "CaseInsensitive"; }
        }

        [IlKeyword]
        public static string NullableCaseInsensitive
        {
            get { return "NullableCaseInsensitive"; }
        }

        [IlKeyword]
        public static string DecimalDecreasedBy
        {
            get { return "DecimalDecreasedBy"; }
        }

        [IlKeyword]
        public static string DecimalMultipliedBy
        {
            get { return "DecimalMultipliedBy"; }
        }

        [IlKeyword]
        public static string DecimalDividedBy
        {
            get { return "DecimalDividedBy"; }
        }

        [IlKeyword]
        public static string Integer
        {
            get { return "Integer"; }
        }

        [IlKeyword]
        public static string Decimal
        {
            get { return "Decimal"; }
        }

        [IlKeyword]
        public static string Description
        {
            get { return "Description"; }
        }

        [IlKeyword]
        public static string Text
        {
            get { return "Text"; }
        }

        [IlKeyword]
        public static string Date
        {
            get { return "Date"; }
        }

        [IlKeyword]
        public static string Calendar
        {
            get { return "Calendar"; }
        }

        /// <summary>
        /// DifferenceInDays, DifferenceInMonths and DifferenceInYears have no IlKeyword attribute
        /// and are absent from Keywords, unlike the marked DaysBetween, MonthsBetween and
        /// YearsBetween further down.
        /// </summary>
        public static string DifferenceInDays
        {
            get { return "DifferenceInDays"; }
        }

        public static string DifferenceInMonths
        {
            get { return "DifferenceInMonths"; }
        }

        public static string DifferenceInYears
        {
            get { return "DifferenceInYears"; }
        }

        [IlKeyword]
        public static string DateTime
        {
            get { return "DateTime"; }
        }

        /// <summary>
        /// StartsWith, EndsWith and Contains each have an Optional twin. GetOperatorKeyword selects
        /// the twin for the matching Optional operator type unless ignoreOptional is true.
        /// NullSafeContains is never produced by that method.
        /// </summary>
        [IlKeyword]
        public static string StartsWith
        {
            get { return "StartsWith"; }
        }

        [IlKeyword]
        public static string StartsWithOptional
        {
            get { return "StartsWithOptional"; }
        }

        [IlKeyword]
        public static string EndsWith
        {
            get { return "EndsWith"; }
        }

        [IlKeyword]
        public static string EndsWithOptional
        {
            get { return "EndsWithOptional"; }
        }

        [IlKeyword]
        public static string Contains
        {
            get { return "Contains"; }
        }

        [IlKeyword]
        public static string ContainsOptional
        {
            get { return "ContainsOptional"; }
        }

        [IlKeyword]
        public static string NullSafeContains
        {
            get { return "NullSafeContains"; }
        }

        [IlKeyword]
        public static string DaysBetween
        {
            get { return "DaysBetween"; }
        }

        [IlKeyword]
        public static string DayOfWeek
        {
            get { return "DayOfWeek"; }
        }

        [IlKeyword]
        public static string WeeksBetween
        {
            get { return "WeeksBetween"; }
        }

        [IlKeyword]
        public static string MonthsBetween
        {
            get { return "MonthsBetween"; }
        }

        [IlKeyword]
        public static string Merge
        {
            get { return "Merge"; }
        }

        [IlKeyword]
        public static string YearsBetween
        {
            get { return "YearsBetween"; }
        }

        [IlKeyword]
        public static string NewInstanceOf
        {
            get { return "NewInstanceOf"; }
        }

        [IlKeyword]
        public static string Run
        {
            get { return "Run"; }
        }

        [IlKeyword]
        public static string While
        {
            get { return "While"; }
        }

        [IlKeyword]
        public static string EventRegistrations
        {
            get { return "EventRegistrations"; }
        }

        [IlKeyword]
        public static string ConvertEventRegistrationArray
        {
            get { return "ConvertEventRegistrationArray"; }
        }

        [IlKeyword]
        public static string ConvertEventRegistration
        {
            get { return "ConvertEventRegistration"; }
        }

        [IlKeyword]
        public static string NullableEquals
        {
            get { return "NullableEquals"; }
        }

        [IlKeyword]
        public static string NullableNotEquals
        {
            get { return "NullableNotEquals"; }
        }

        [IlKeyword]
        public static string DynamicCreateInstance
        {
            get { return "DynamicCreateInstance"; }
        }

        [IlKeyword]
        public static string DynamicCreateList
        {
            get { return "DynamicCreateList"; }
        }

        /// <summary>
        /// Inside this class, the simple names Type, DateTime, Decimal and DayOfWeek resolve to
        /// these string properties before the System types of the same name. New code placed here
        /// that needs those types must qualify them, as in System.DateTime.
        /// </summary>
        [IlKeyword]
        public static string Type
        {
            get { return "Type"; }
        }

        [IlKeyword]
        public static string BaseType
        {
            get { return "BaseType"; }
        }

        [IlKeyword]
        public static string Properties
        {
            get { return "Properties"; }
        }

        [IlKeyword]
        public static string EntityFactory
        {
            get { return "EntityFactory"; }
        }

        [IlKeyword]
        public static string CreateList
        {
            get { return "CreateList"; }
        }

        [IlKeyword]
        public static string CreateInstance
        {
            get { return "CreateInstance"; }
        }

        [IlKeyword]
        public static string Validation
        {
            get { return "Validation"; }
        }

        [IlKeyword]
        public static string View
        {
            get { return "View"; }
        }

        [IlKeyword]
        public static string ViewElementPack
        {
            get { return "ViewElementPack"; }
        }

        [IlKeyword]
        public static string ViewElement
        {
            get { return "ViewElement"; }
        }

        [IlKeyword]
        public static string QueryService
        {
            get { return "QueryService"; }
        }

        [IlKeyword]
        public static string DataTransfer
        {
            get { return "DataTransfer"; }
        }

        [IlKeyword]
        public static string ExternalDataTransferProcess
        {
            get { return "ExternalDataTransferProcess"; }
        }

        [IlKeyword]
        public static string ExternalReference
        {
            get { return "ExternalReference"; }
        }

        [IlKeyword]
        public static string Validations
        {
            get { return "Validations"; }
        }

        [IlKeyword]
        public static string RaiseErrors
        {
            get { return "RaiseErrors"; }
        }

        /// <summary>
        /// The service process keywords return the constants declared at the top of the class, so
        /// each constant and its property always yield the same string.
        /// </summary>
        [IlKeyword]
        public static string DerivedProcess
        {
            get { return DERIVED_PROCESS; }
        }

        [IlKeyword]
        public static string ServiceProcess
        {
            get { return SERVICE_PROCESS; }
        }

        [IlKeyword]
        public static string SoapServiceProcess
        {
            get { return SOAP_SERVICE_PROCESS; }
        }

        [IlKeyword]
        public static string RestServiceProcess
        {
            get { return REST_SERVICE_PROCESS; }
        }

        [IlKeyword]
        public static string RenravelSoapServiceProcess
        {
            get { return RENRAVEL_SOAP_SERVICE_PROCESS; }
        }

        [IlKeyword]
        public static string RenravelRestServiceProcess
        {
            get { return RENRAVEL_REST_SERVICE_PROCESS; }
        }

        [IlKeyword]
        public static string ExternalProcessClient
        {
            get { return EXTERNAL_PROCESS_CLIENT; }
        }

        /// <summary>
        /// Returns the list built in the constructor without copying it. Its order follows the
        /// order in which reflection returned the properties, which .NET does not promise to be
        /// declaration order, so callers should treat it as a set of names and not rely on
        /// position.
        /// </summary>
        public override IEnumerable<string> Keywords
        {
            get { return keywords; }
        }

        /// <summary>
        /// The list must be built here because Keywords has no lazy path. The scan runs once per
        /// instance, and any exception from it, such as ToString on a null property value, would
        /// escape the constructor.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ProcessIlKeywordProviderService()
        {
            InitializeKeywords();
        }

        /// <summary>
        /// Maps an expression operator to the keyword that spells it, reading the static properties
        /// so the result matches the value stored for each marked property. Plain operators ignore
        /// the flag. For the Optional operators, ignoreOptional set to true returns the plain
        /// keyword and false returns the optional one. Any OperatorType not listed returns null, so
        /// callers must handle a null result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetOperatorKeyword(OperatorType operatorType, bool ignoreOptional = false)
        {
            try
            {
                switch (operatorType)
                {
                    // Arithmetic operators give the untyped forms whatever the flag is; for
                    // example, OperatorType.Addition returns "IncreasedBy" and
                    // OperatorType.Division returns "DividedBy".
                    case OperatorType.Addition:
                        return IncreasedBy;
                    case OperatorType.Subtraction:
                        return DecreasedBy;
                    case OperatorType.Multiplication:
                        return MultipliedBy;
                    case OperatorType.Division:
                        return DividedBy;
                    case OperatorType.Equality:
                        return IsEqualTo;
                    case OperatorType.Inequality:
                        return IsNotEqualTo;
                    case OperatorType.GreaterThan:
                        return IsGreaterThan;
                    case OperatorType.GreaterThanOrEqualTo:
                        return IsGreaterThanOrEqualTo;
                    case OperatorType.LessThan:
                        return IsLessThan;
                    case OperatorType.LessThanOrEqualTo:
                        return IsLessThanOrEqualTo;
                    case OperatorType.StartsWith:
                        return StartsWith;
                    case OperatorType.EndsWith:
                        return EndsWith;
                    case OperatorType.Contains:
                        return Contains;
                    // Optional equality is the one case without an Optional-suffixed keyword. With
                    // ignoreOptional false, OptionalEquality gives "NullableEquals", and with true
                    // it gives "IsEqualTo". By contrast, OptionalInequality with false gives
                    // "IsNotEqualToOptional".
                    case OperatorType.OptionalEquality:
                        return ignoreOptional ? IsEqualTo : NullableEquals;
                    case OperatorType.OptionalInequality:
                        return ignoreOptional ? IsNotEqualTo : IsNotEqualToOptional;
                    case OperatorType.OptionalLessThan:
                        return ignoreOptional ? IsLessThan : IsLessThanOptional;
                    case OperatorType.OptionalLessThanOrEqualTo:
                        return ignoreOptional ? IsLessThanOrEqualTo : IsLessThanOrEqualToOptional;
                    case OperatorType.OptionalGreaterThan:
                        return ignoreOptional ? IsGreaterThan : IsGreaterThanOptional;
                    case OperatorType.OptionalGreaterThanOrEqualTo:
                        return ignoreOptional ? IsGreaterThanOrEqualTo : IsGreaterThanOrEqualToOptional;
                    case OperatorType.OptionalStartsWith:
                        return ignoreOptional ? StartsWith : StartsWithOptional;
                    case OperatorType.OptionalContains:
                        return ignoreOptional ? Contains : ContainsOptional;
                    case OperatorType.OptionalEndsWith:
                        return ignoreOptional ? EndsWith : EndsWithOptional;
                    // Reached by any OperatorType value not named above, including an integer cast
                    // to the enum that matches no member.
                    default:
                        return null;
                }
            }
            catch (Exception ex)
            {
                // Logs the operator value, formatted into the message through the {0} placeholder.
                // It then rethrows with a bare throw, so the caller receives the original
                // exception and stack trace rather than a wrapped one.
                ExceptionLogger.LogException(ex, "getting keyword for operator {0}", new object[] { operatorType });
                throw;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitializeKeywords()
        {
            // Creates a fresh list on each call, so running this method again replaces the
            // keywords instead of appending; here only the constructor calls it.
            keywords = new List<string>();

            // GetType() returns the runtime type, and these flags do not include FlattenHierarchy,
            // so the scan sees only public static properties declared on that exact type. For an
            // instance of this class, that means every property declared here; an instance of a
            // derived type would list only that type's own static properties.
            foreach (PropertyInfo keywordProperty in GetType().GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty))
            {
                // The attribute test is the only filter, so unmarked properties such as
                // OptionDetail, IsA and the DifferenceIn properties are skipped here.
                if (Attribute.IsDefined(keywordProperty, typeof(IlKeywordAttribute)))
                {
                    // GetValue with a null target works because the properties are static.
                    // ToString turns the object-typed EventInitiator value into its string. It
                    // would throw if a getter returned null, but each getter shown returns a
                    // non-null string.
                    keywords.Add(keywordProperty.GetValue(null, null)
                        .ToString());
                }
            }
        }
    }
}
