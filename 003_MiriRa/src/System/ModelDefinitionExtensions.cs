using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common.Identifiers;
using MiriRa.Common;
using MiriRa.Entity;

// ReSharper disable once CheckNamespace: This is by design
namespace System
   {
   /// <summary>
   /// Extension methods over model definitions, placed in the System namespace so they resolve
   /// without an extra using directive.
   /// </summary>
   public static class ModelDefinitionExtensions
      {
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static void ModifyImmutable<TSource>(this TSource immutableObject,
                                                  Action<TSource> action)
         where TSource : IImmutableObject
      {
         // The previous flag is captured so a nested call restores the outer state instead of
         // forcing the object immutable.
         var isImmutable = immutableObject.IsImmutable;
         try
         {
         immutableObject.IsImmutable = false;
         action(immutableObject);
         }
         finally
         {
         // Restored in finally so a throwing action never leaves the object writable.
         immutableObject.IsImmutable = isImmutable;
         }
      }
      /// <summary>
      /// Reverses the dependency order so derived models come before their bases, which forces the
      /// whole sequence to be computed first.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static IEnumerable<TInheritanceModel> OrderByInheritanceDesc<TInheritanceModel>(this IEnumerable<TInheritanceModel> models)
         where TInheritanceModel : IInheritanceModel => models.OrderByInheritance().Reverse();
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static IEnumerable<TInheritanceModel> OrderByInheritance<TInheritanceModel>(this IEnumerable<TInheritanceModel> models)
         where TInheritanceModel : IInheritanceModel
      {
         // ToDictionary throws on duplicate ids, so every model in the input must have a distinct
         // Id.
         var namedModelDefinitionDictionary = models.ToDictionary(model => model.Id);
         var alreadyOrderedModels = new HashSet<Identifier>();
         // Models whose base or merge source is outside the input are treated as independent and
         // yielded on first dequeue.
         var modelsInQueue = new Queue<TInheritanceModel>(namedModelDefinitionDictionary.Values);

         // A cycle among the input models, such as A based on B and B based on A, re-enqueues
         // forever and this loop never ends.
         while (modelsInQueue.Count > 0)
         {
         var model = modelsInQueue.Dequeue();

         // The specified model is based on another model
         if (model.BaseModel != null && namedModelDefinitionDictionary.ContainsKey(model.BaseModel.Id))
            {
            if (alreadyOrderedModels.Contains(model.BaseModel.Id)) // The base model is in the list of models already in sequence.
               {
               alreadyOrderedModels.Add(model.Id);
               yield return model;
               }
            else // The base model has not yet yielded, so put it back in the queue to be dequeued later.
               {
               // Re-enqueued at the back, so for input [B based on A, A] the output is A then B.
               modelsInQueue.Enqueue(model);
               }
            }
         else if (model is IExtendedEntityDefinition extendedEntityModel && extendedEntityModel.MergedFrom != null && namedModelDefinitionDictionary.ContainsKey(extendedEntityModel.MergedFrom.Id))
            {
            // A model with a base model in the input waits only for that base; its merge source is
            // consulted only when no such base is present.
            if (alreadyOrderedModels.Contains(extendedEntityModel.MergedFrom.Id)) // The merge model is in the list of models already in sequence.
               {
               alreadyOrderedModels.Add(model.Id);
               yield return model;
               }
            else // The merge model has not yet yielded, so put it back in the queue to be dequeued later.
               {
               modelsInQueue.Enqueue(model);
               }
            }
         else // The model is not dependendent on another model
            {
            alreadyOrderedModels.Add(model.Id);
            yield return model;
            }
         }
      }
      }
   }
