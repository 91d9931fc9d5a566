using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

namespace PelvoTor
{
    partial class DocumentProcessor
    {
        /// <summary>
        /// The model reader's start: reads the document's model into the scene through a temporary
        /// 3D view, with the reader's parameters and progress. Returns the warnings of the read.
        /// The temporary view is made inside a transaction that is rolled back at the end, so the
        /// document is left as it was.
        /// </summary>
        public static unsafe List<string> Process(Document doc, LcNwcScene__Handle* scene, LcIFCRCEParameters* parameters, LcNwcProgress__Handle* progress)
        {
            // All three states are set before Run, which reads them back through ExporterStates.
            ExporterStates.SetParameters(parameters);
            ExporterStates.SetProgress(RevitProgress.Create(progress));
            ExporterStates.SetStates(new StateDictionary(doc));
            try
            {
                using (DocumentProcessor processor = new DocumentProcessor(doc, scene))
                using (Transaction transaction = new Transaction(doc, "Temporary 3D view"))
                {
                    transaction.Start();
                    processor.m_converted_view = processor.Create3DView();
                    if (processor.m_converted_view == null)
                        throw new Autodesk.Revit.Exceptions.InvalidOperationException("the document has no 3D view type");
                    // ElementInfo reads this view back from the states and hides elements whose
                    // category is hidden in it.
                    ExporterStates.GetStates().SetActiveView(processor.m_converted_view);
                    processor.Run();
                    // The rollback comes only after Run has finished, because the export needs the
                    // temporary view to exist.
                    transaction.RollBack();
                }
                // The warnings are read here, before the finally block resets the states that hold
                // them.
                return ExporterStates.GetWarnings().Select(w => w.GetMessage()).ToList();
            }
            finally
            {
                ExporterStates.Reset();
            }
        }

        unsafe void Run()
        {
            RevitProgress progress = ExporterStates.GetProgress();
            progress.SetProgressLabel("Reading model");
            TimingReporter.Start("Export of view");
            using (ExportContext context = new ExportContext(m_document, m_pGroups))
            using (CustomExporter exporter = new CustomExporter(m_document, context))
                exporter.Export(m_converted_view);
            TimingReporter.Stop();
            // When progress reports that the read should stop, Run returns before building
            // anything, and progress stays below 0.5.
            if (!progress.GetKeepGoing())
                return;
            progress.SetProgress(0.5);

            TimingReporter.Start("Build of scene");
            // An 8-byte native cell wraps the scene handle so IfcProperties can take an LcNwcScene
            // pointer. The finally block frees it with the same size.
            LcNwcScene* sceneCell = (LcNwcScene*)Module1.@new(8UL);
            sceneCell->data_object = m_scene;
            try
            {
                using (IfcProperties ifcProps = new IfcProperties(sceneCell, m_document, m_pGroups))
                {
                    // Connections are resolved for every element in a first pass, so the build
                    // pass below runs only after all of them are resolved.
                    foreach (GroupTree tree in m_pGroups)
                    {
                        Element element = ElementOf(tree);
                        if (element != null)
                            ifcProps.ResolveConnections(element);
                    }
                    foreach (GroupTree tree in m_pGroups)
                    {
                        Element element = ElementOf(tree);
                        // Trees that go on a level are gathered into that level's layer group. All
                        // other trees are built and added straight to the scene, and a tree whose
                        // build returns null is dropped.
                        if (element != null && tree.AddToLevel())
                            LayerGroupForElement(ifcProps, element, m_level_to_group).Add(tree);
                        else
                        {
                            NativeGroup built = tree.Build(m_document);
                            if (built != null)
                                Module1.LiNwcSceneAddNode(m_scene, *(LcNwcNode__Handle**)built.Instance());
                        }
                    }
                    List<LevelNode> levels = new List<LevelNode>();
                    foreach (KeyValuePair<ElementId, LayerGroupTree> level in m_level_to_group)
                    {
                        LevelNode node = new LevelNode(level.Value.BuildLayer());
                        // An id that does not resolve to a Level keeps node.elevation as the
                        // LevelNode constructor left it.
                        Level levelElement = m_document.GetElement(level.Key) as Level;
                        if (levelElement != null)
                            node.elevation = levelElement.Elevation;
                        levels.Add(node);
                    }
                    // The levels are sorted before they are added, so they reach the scene in
                    // elevation order rather than dictionary order.
                    levels.Sort(LevelNode.OrderByElevation);
                    foreach (LevelNode level in levels)
                        Module1.LiNwcSceneAddNode(m_scene, *(LcNwcNode__Handle**)level.node.Instance());
                    ifcProps.WriteSets(m_pGroups);
                }
            }
            finally
            {
                Module1.delete(sceneCell, 8UL);
            }

            StateDictionary states = ExporterStates.GetStates();
            foreach (View3D view in new FilteredElementCollector(m_document).OfClass(typeof(View3D)).Cast<View3D>().ToList())
            {
                // The temporary view and all view templates are skipped, so only the document's
                // own 3D views are written.
                if (view.Id != m_converted_view.Id && !view.IsTemplate)
                    states.AddView(view, view.Name);
            }
            states.WriteViews(m_scene);
            TimingReporter.Stop();
            progress.SetProgress(1.0);
        }

        Element ElementOf(GroupTree tree)
        {
            // An element id the document does not know gives null. Both callers in Run test for
            // null and then skip the element's connections and its level grouping.
            return m_document.GetElement(new ElementId(tree.GetElementInfo().GetId()));
        }
    }
}
