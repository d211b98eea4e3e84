/*
 * Loads, finds and saves category icons through a data access object held by a singleton service.
 * Listing walks every library of the current project, asks the data access object for that
 * library's icon records and turns each record into a CategoryIcon. Lookup by id scans that list.
 * Each method logs a failure and rethrows it.
 */
namespace MiriRa.Taxonomy
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Common;

    using Renravel.Dal.Interface;

    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Identifiers;
    using Renravel.Common.ServiceLocation;
    using Renravel.Common.Utility;

    using Project;

    #endregion

    [Singleton]
    public class CategoryIconService : ICategoryIconService, IEditableComponentService
    {
        #region Fields & Props

        private readonly ICategoryIconDao _categoryIconDao;

        /// <summary>
        /// Returns the single instance registered with the service factory rather than a new
        /// service.
        /// </summary>
        public static ICategoryIconService Current => ServiceFactory.Current.GetSingleton<ICategoryIconService>();

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="categoryIconDao">category icon data access object</param>
        public CategoryIconService(ICategoryIconDao categoryIconDao)
        {
            _categoryIconDao = categoryIconDao;
        }

        /// <summary>
        /// Finds a component by the given identifier
        /// </summary>
        /// <param name="identifier">identifier</param>
        /// <returns>component by the given identifier</returns>
        IEditableComponent IEditableComponentService.FindById(Identifier identifier)
        {
            try
            {
                // Forwards to the typed lookup, so a miss yields null; a failure is logged here as
                // well.
                return FindById(identifier);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding component by id [{0}]", identifier);
                throw;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Saves the category icon
        /// </summary>
        /// <param name="categoryIcon">category icon to save</param>
        /// <param name="contentStream">content stream</param>
        public void Save(CategoryIcon categoryIcon, Stream contentStream)
        {
            try
            {
                // The storage location comes from the icon's current project, library, category
                // tag name and hover flag; the stream is handed on and not disposed here.
                _categoryIconDao.Save(categoryIcon.PersistencePathDetails, contentStream);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "saving the category icon [{0}]", categoryIcon);
                throw;
            }
        }

        /// <summary>
        /// Finds the category icon with the given id
        /// </summary>
        /// <param name="categoryIconId">category icon id</param>
        /// <returns>category icon with the given id</returns>
        public CategoryIcon FindById(Identifier categoryIconId)
        {
            try
            {
                Guard.NullArgument(categoryIconId, "categoryIconId");

                // Linear scan over every icon in every library, with the data access object
                // queried again on each call; returns null when no icon matches.
                return RetrieveCategoryIcons().FirstOrDefault(icon => icon.Id == categoryIconId);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding category icon with id [{0}]", categoryIconId);
                throw;
            }
        }

        /// <summary>
        /// Retrieves category icons
        /// </summary>
        /// <returns>list of category icons</returns>
        public IEnumerable<CategoryIcon> RetrieveCategoryIcons()
        {
            try
            {
                // The query is deferred: the data access object is called per library only when
                // the result is enumerated. Each record's name becomes a category tag, while its
                // library record and hover flag pass straight through.
                return ProjectDefinition.Current.Libraries.SelectMany(lib => _categoryIconDao.RetrieveCategoryIcons(ProjectDefinition.Current.ProjectDco, lib.LibraryDco).Select(iconDco => new CategoryIcon(new Tag(iconDco.Name, TagType.Category), iconDco.Library, iconDco.IsHover)));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving category icons");
                throw;
            }
        }

        #endregion
    }
}
