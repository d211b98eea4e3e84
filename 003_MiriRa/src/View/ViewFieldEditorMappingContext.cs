/*
 * Carries the container definition and reference tracker used when mapping view field editors, as
 * two plain settable properties with no checks.
 */
namespace MiriRa.View
{
  using MiriRa.Translation;

  public class ViewFieldEditorMappingContext
  {
    private IViewElementContainerDefinition viewElementContainerDefinition;
    private ReferenceTracker referenceTracker;

    public IViewElementContainerDefinition ViewElementContainerDefinition
    {
      get
      {
        return this.viewElementContainerDefinition;
      }
      set
      {
        this.viewElementContainerDefinition = value;
      }
    }

    public ReferenceTracker ReferenceTracker
    {
      get
      {
        return this.referenceTracker;
      }
      set
      {
        this.referenceTracker = value;
      }
    }
  }
}
