using MiriRa.Project;

namespace MiriRa.Common
{
  /// <summary>
  /// Tracks a timestamp for the whole model and one for each library.
  /// </summary>
  public interface IChangeTrackable
  {
    #region Properties

    /// <summary>
    /// The timestamp value of the last change in the overall implementation model. The value is updated to the new timestamp any time an atomic change to the implementaiton
    /// is applied. This can be any atomic change that affects the model in the project. This value can be used to determine if the model has changed. Whenever a change in model has been 
    /// referenced this value should be the new basis for determing whether anything else has changed. Until a new change is processed, the timestamp shall be zero,
    /// indicating that no changes have taken place.This change timestamp will almost always be greater than the timestamp maintained in the Project itself as it indicates interim changes that
    /// have occurred and are available, however the project timestamp is update only after the change model is retrieved and processed.
    /// </summary>
    long LastUpdateTimestamp { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Initialize and Reset each act on one library, leaving the timestamps of other libraries
    /// untouched.
    /// </summary>
    void InitializeLastUpdateTimestampForLibrary(ILibraryDefinition libraryDefinition);

    /// <summary>
    /// Sets up the timestamps for all libraries at once.
    /// </summary>
    void InitializeLastUpdateTimestamps();

    void ResetLastUpdateTimestampForLibrary(ILibraryDefinition libraryDefinition);

    /// <summary>
    /// Retrieves the last timestamp value for a specified library. Zero is returned if defintion has not yet been updated for the specified library. The
    /// timestamp value indicates the time for the last atomic change to a component in the specified library.
    /// </summary>
    long RetrieveLastUpdateTimestampForLibrary(ILibraryDefinition libraryDefinition);

    #endregion
  }
}
