/*
 * Keeps an in-memory Lucene index of model definitions and answers free-text searches over it with
 * definition identifiers ranked by score. CreateIndex must run before Search, which returns null
 * until then. Each rebuild replaces the shared directory and searcher, turning every definition
 * into a document with analyzed Name, Tags and Category fields, a Description field when one
 * exists, and a stored Id. Search parses the text against those four fields, appending a trailing
 * wildcard to plain words, and maps each hit back to its Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common.ServiceLocation;
using MiriRa.Common;
using MiriRa.Taxonomy;
using Lucene.Net.Util;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Renravel.Common.Identifiers;
using Renravel.Common;
using Renravel.Common.Attribute;

namespace MiriRa.Search
{
  /// <summary>
  /// Current fetches this class's shared instance from the service factory, so the index lives on
  /// between calls.
  /// </summary>
  [SingletonAttribute]
  public class ModelDefinitionSearchService : IModelDefinitionSearchService
  {
    private readonly StandardAnalyzer m_Analyzer;
    private readonly MultiFieldQueryParser m_MultiParser;

    /// <summary>
    /// Both fields are replaced by CreateIndex; Search and parseID read them.
    /// </summary>
    private RAMDirectory m_Index;
    private IndexSearcher m_Searcher;

    public static IModelDefinitionSearchService Current
    {
      get { return ServiceFactory.Current.GetSingleton<IModelDefinitionSearchService>(); }
    }

    public ModelDefinitionSearchService()
    {
      m_Analyzer = new StandardAnalyzer(LuceneVersion.LUCENE_48);

      // Start out by searching over all fields.
      m_MultiParser = new MultiFieldQueryParser(LuceneVersion.LUCENE_48, new[] { "Tags", "Category", "Description", "Name" },
        new StandardAnalyzer(LuceneVersion.LUCENE_48)) { AllowLeadingWildcard = true };
    }

    public void CreateIndex(IEnumerable<IModelDefinition> modelDefinitions)
    {
      try
      {
        // The previous directory is released before a new one is built, while the old searcher is
        // swapped out only after the new index commits.
        if (m_Index != null)
          m_Index.Dispose();

        m_Index = new RAMDirectory();

        using (var writer = new IndexWriter(m_Index, new IndexWriterConfig(LuceneVersion.LUCENE_48, m_Analyzer)))
        {
          foreach (var modelDefinition in modelDefinitions)
            writer.AddDocument(toDocument(modelDefinition));

          // Merging into a single segment before committing lets the reader opened below see one
          // compact segment.
          writer.ForceMerge(1);
          writer.Commit();
        }

        // The old reader is closed before a new one opens over the rebuilt directory.
        if (m_Searcher != null)
          m_Searcher.IndexReader.Dispose();

        m_Searcher = new IndexSearcher(DirectoryReader.Open(m_Index));
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "indexing the searchable contents of the given model definitions");
        throw;
      }
    }

    public List<Identifier> Search(string searchText)
    {
      try
      {
        if (m_Searcher != null)
        {
          searchText = searchText.Trim();
          Query query;
          // Blank text, or text the parser rejects both with and without the wildcard, ends in
          // null rather than an empty list.
          if (!string.IsNullOrWhiteSpace(searchText) && tryParseSearchQuery(searchText, out query))
          {
            // Asking for as many hits as there are documents gives every hit, ordered by score.
            var results = m_Searcher.Search(query, Math.Max(1, m_Searcher.IndexReader.MaxDoc));
            return results.ScoreDocs.Select(parseID).ToList();
          }
        }
        return null;
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "searching for models matching the text '{0}'", searchText);
        throw;
      }
    }

    private static Field newField(string name, string value, float boost = 1.0f)
    {
      // A null value becomes empty text. With Store.NO the text can be searched but not read back,
      // which leaves Id as the only retrievable value.
      var result = new TextField(name, value ?? string.Empty, Field.Store.NO);
      result.Boost = boost;
      return result;
    }

    private bool tryParseSearchQuery(string query, out Query result)
    {
      query = query.Trim();
      result = null;

      try
      {
        /*
         * If it contains any sort of control character, pass it directly to the parser else
         * by default, we want to enable the wildcard matching at the end of the word to 
         * deliver partial matching.
         */
        if (query.IndexOfAny(new char[] { '(', ')', '"', '+', '-', '*', ':' }) >= 0)
          result = m_MultiParser.Parse(query);
        else
          result = m_MultiParser.Parse(query + '*');
      }
      catch (ParseException)
      {
        // If the text with the added '*' fails to parse, it is tried once more as typed. A second
        // failure makes the method return false.
        try
        {
          result = m_MultiParser.Parse(query);
        }
        catch (ParseException)
        {
          return false;
        }
      }

      return true;
    }

    private Document toDocument(IModelDefinition modelDefinition)
    {
      var doc = new Document();

      // Name and Category carry a 1.5 boost, so matches there outweigh the same match in Tags or
      // Description at 1.0.
      doc.Add(newField("Name", modelDefinition.Name, 1.5f));
      doc.Add(newField("Tags", string.Join(", ", modelDefinition.Tags.Select(tag => tag.TagName).ToArray())));
      // Category takes only category-type tag names, so such a tag appears in both Tags and
      // Category.
      doc.Add(newField("Category", string.Join(", ", modelDefinition.Tags.Where(tag => tag.TagType == TagType.Category).Select(tag => tag.TagName).ToArray()), 1.5f));
      // A StoredField is kept but not indexed, so Id can't be searched, yet parseID can read it
      // back.
      doc.Add(new StoredField("Id", Convert.ToString(modelDefinition.Id)));

      if (!modelDefinition.Description.IsNullOrEmpty())
      {
        doc.Add(newField("Description", modelDefinition.Description));
      }
      return doc;
    }

    private Identifier parseID(ScoreDoc doc)
    {
      // doc.Doc is the internal document number, which only means something to the searcher that
      // produced the hit.
      return Identifier.Parse(m_Searcher.Doc(doc.Doc).Get("Id"));
    }
  }
}
