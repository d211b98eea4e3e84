using System;
using ActiproSoftware.Text;
using MiriRa.TypeDefinition;

namespace Renravel.UI.Common.UserControls.ExpressionEditor.QuickInfoProvider
{
  /// <summary>
  /// Represents important context information for a quick info provider.
  /// </summary>
  public class Context
  {
    private readonly TextSnapshotOffset _snapshotOffset;
    private ContextType _type;
    private ITypeDefinition _dataType;
    private string _description;
    private string _errorMessage;
    private IMethodDefinition _methodDefinition;
    private TextSnapshotRange? _initializationSnapshotRange;

    /// <summary>
    /// Gets or sets the data type of the model info.
    /// </summary>
    /// <value>The type of the data.</value>
    public ITypeDefinition DataType
    {
      get { return _dataType; }
      set { _dataType = value; }
    }
    /// <summary>
    /// Gets or sets the description of the model info.
    /// </summary>
    /// <value>The description.</value>
    public string Description
    {
      get { return _description; }
      set { _description = value; }
    }
    /// <summary>
    /// Gets or sets the error message of the model info.
    /// </summary>
    /// <value>The error message.</value>
    public string ErrorMessage
    {
      get { return _errorMessage; }
      set { _errorMessage = value; }
    }
    /// <summary>
    /// Gets or sets the method definition for the quick info.
    /// </summary>
    public IMethodDefinition MethodDefinition
    {
      get { return _methodDefinition; }
      set { _methodDefinition = value; }
    }
    /// <summary>
    /// Gets or sets the method initialization snapshot range.
    /// </summary>
    public TextSnapshotRange? InitializationSnapshotRange
    {
      get { return _initializationSnapshotRange; }
      set { _initializationSnapshotRange = value; }
    }
    /// <summary>
    /// Gets the snapshot offset for which the <see cref="Context"/> is relevant.
    /// </summary>
    public TextSnapshotOffset SnapshotOffset
    {
      get { return _snapshotOffset; }
    }
    /// <summary>
    /// Gets or sets the type of the <see cref="Context"/>.
    /// </summary>
    public ContextType Type
    {
      get { return _type; }
      set { _type = value; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Context"/> class.
    /// </summary>
    /// <param name="snapshotOffset">The snapshot offset for which the context is relevant.</param>
    /// <exception cref="ArgumentNullException"><paramref name="snapshotOffset"/> is deleted.</exception>
    public Context(TextSnapshotOffset snapshotOffset)
    {
      // A deleted offset is rejected, reported as ArgumentNullException.
      if (snapshotOffset.IsDeleted) throw new ArgumentNullException("snapshotOffset");

      _snapshotOffset = snapshotOffset;
    }

    public override bool Equals(object objContext)
    {
      Context other = objContext as Context;
      if (other != null)
      {
        // Equality uses only InitializationSnapshotRange and Type, while the hash uses
        // SnapshotOffset, so two contexts can be equal but have different hash codes.
        return (other.InitializationSnapshotRange == InitializationSnapshotRange && other.Type == Type);
      }

      return false;
    }
    public override int GetHashCode()
    {
      // Uses the readonly offset, so the hash does not change when the settable properties change.
      return this.SnapshotOffset.GetHashCode();
    }
    public override string ToString()
    {
      return string.Format("SimpleContext[Type={0}]", this.Type);
    }
  }
}
