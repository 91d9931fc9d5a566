/*
 * Drives an IFC import into a native scene. Read first estimates the item count from the file
 * length and installs progress reporting. The import core then feeds a Consumer, which builds the
 * scene, and the progress state is reset even on failure. Afterwards the file header is parsed and
 * its non-empty fields are attached to the scene as one property tab.
 */
using System;
using System.IO;

using Autodesk.Revit.DB;

namespace PelvoTor
{
   internal class ConsumerProcessor
   {
      private static Int32 s_itemsGuess;

      public static void Init(FileInfo srcFile)
      {
         // Estimates the item count from the file size, rounded up: a 9,000-byte file gives 2, and
         // a 9,001-byte file gives 3.
         s_itemsGuess = (Int32)Math.Ceiling((float)srcFile.Length / 4500.0);
      }

      /// <summary>
      /// Processing must come before CleanUp, because both calls act on the consumer returned by
      /// GetConsumer.
      /// </summary>
      unsafe public static void Process(Document doc, LcNwcScene__Handle* scene_handle)
      {
         Consumer.GetConsumer().ProcessItems(doc, scene_handle);
         Consumer.GetConsumer().CleanUp();
      }

      public static Int32 GetItemsGuess()
      {
         return s_itemsGuess;
      }

      /// <summary>
      /// The IFC reader's start: the import core reports the file's entities to a new Consumer,
      /// which then builds them into the scene with progress; the file's header goes on the scene
      /// as an "IFC File" tab.
      /// </summary>
      unsafe public static void Read(FileInfo srcFile, Document doc, LcNwcScene__Handle* scene_handle, LcNwcProgress__Handle* progress = null)
      {
         Init(srcFile);
         ExporterStates.SetProgress(RevitProgress.Create(progress));
         try
         {
            Revit.IFC.Import.Core.Importer.Import(srcFile.FullName, doc, new Consumer());
            Process(doc, scene_handle);
         }
         finally
         {
            ExporterStates.Reset();
         }
         // The header is read in a separate pass after the import, and this part runs only if the
         // import did not throw.
         using (IfcFile file = new IfcFile(srcFile.FullName))
         {
            file.ParseHeader();
            LcNwcAttribute__Handle* tab = (LcNwcAttribute__Handle*)Module1.LiNwcPropertyAttributeCreate();
            fixed (char* name = "IFC File")
            {
               Module1.LiNwcAttributeSetName(tab, name);
               Module1.LiNwcAttributeSetClassName(tab, name, name);
            }
            string[,] header =
            {
               { "Description", file.Description }, { "Name", file.Name },
               { "Time Stamp", file.TimeStamp?.ToString("yyyy-MM-dd'T'HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) },
               { "Author", file.Author }, { "Organization", file.Organization }, { "Preprocessor", file.PreprocessorVersion },
               { "Originating System", file.OriginatingSystem }, { "Authorization", file.Authorization }, { "Schema", file.Schema },
            };
            for (int i = 0; i < header.GetLength(0); i++)
            {
               // Missing or empty values, including a null time stamp, are left out of the tab.
               if (String.IsNullOrEmpty(header[i, 1]))
                  continue;
               using (NamedData data = NamedData.Create(header[i, 0], BuiltInParameter.INVALID, BuiltInParameterGroup.INVALID, header[i, 1]))
                  fixed (char* user = data.m_public_name, priv = data.m_private_name)
                     Module1.LiNwcPropertyAttributeAddProperty(tab, user, priv, data.Handle());
            }
            Module1.LiNwcSceneAddAttribute(scene_handle, tab);
            Module1.LiNwcAttributeDestroy(tab);
         }
      }
   }
}
