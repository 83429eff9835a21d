/*
 * Registers the available scraping engines under numeric IDs and builds them on demand. The
 * Instance getter creates one manager and fills its list the first time it is used. CreateEngine
 * looks up a WorkEngineDes by ID, creates its type by reflection, and copies the display name and
 * ID onto the new engine. SingleEngineBase later copies that ID into each ResultItem.
 */
using System;
using System.Collections.Generic;

namespace MagnetEngine
{
    /// <summary>
    /// Describes one registered engine: display name, numeric ID and the concrete type to create.
    /// </summary>
    public class WorkEngineDes
    {
        public WorkEngineDes(string name, int id, Type engineType)
        {
            EngineType = engineType;
            EngineName = name;
            EngineID = id;
        }

        public string EngineName { get; set; }
        public int EngineID { get; set; }

        /// <summary>
        /// Must be a concrete AnalyzeEngineBase subclass with a public parameterless constructor;
        /// otherwise CreateEngine fails in CreateInstance or in the cast.
        /// </summary>
        public Type EngineType { get; set; }
    }

    public class EngineManager
    {
        public const string ENGINE_VERSION = "2.11";

        private static EngineManager s_engineManager;

        /// <summary>
        /// Lazy singleton without locking: two threads calling first at the same time can each
        /// build a manager, but it is published only after InitManager has filled it.
        /// </summary>
        public static EngineManager Instance
        {
            get 
            {
                if (s_engineManager == null)
                {
                    EngineManager manager = new EngineManager();
                    manager.InitManager();
                    s_engineManager = manager;
                }
                return EngineManager.s_engineManager; 
            }
        }

        private List<WorkEngineDes> m_engineList;

        /// <summary>
        /// Returns the live list, so any change a caller makes alters what CreateEngine can find.
        /// </summary>
        public List<WorkEngineDes> EngineList
        {
            get { return m_engineList; }
        }

        private void InitManager()
        {
            m_engineList = new List<WorkEngineDes>();

            // IDs are the keys that CreateEngine uses.
            m_engineList.Add(new WorkEngineDes("1号引擎", 1, typeof(CilibaEngine)));
            m_engineList.Add(new WorkEngineDes("2号引擎", 2, typeof(CiliTvEngine)));
            m_engineList.Add(new WorkEngineDes("3号引擎", 3, typeof(CiliSouEngine)));
            m_engineList.Add(new WorkEngineDes("4号引擎", 4, typeof(ZhongziSouEngine)));
            m_engineList.Add(new WorkEngineDes("5号引擎", 5, typeof(BtCherryEngine)));
            m_engineList.Add(new WorkEngineDes("6号引擎", 6, typeof(DiaosiSou)));
            m_engineList.Add(new WorkEngineDes("7号引擎", 7, typeof(BreadSearchEngine)));
            m_engineList.Add(new WorkEngineDes("8号引擎", 8, typeof(BtBookEngine)));
            m_engineList.Add(new WorkEngineDes("9号引擎", 9, typeof(BtSpreadEngine)));
            m_engineList.Add(new WorkEngineDes("10号引擎", 10, typeof(Nms8Engine)));
            m_engineList.Add(new WorkEngineDes("11号引擎", 11, typeof(ShousibaocaiEngine)));
            m_engineList.Add(new WorkEngineDes("12号引擎", 12, typeof(TorrentBaEngine)));
        }

        /// <summary>
        /// Scans every entry without stopping, so with a duplicate ID the last match wins. An
        /// unknown ID, such as 13 with the current list, returns null.
        /// </summary>
        public AnalyzeEngineBase CreateEngine(int engineID)
        {
            AnalyzeEngineBase engine = null;
            foreach (WorkEngineDes engineDes in m_engineList)
            {
                if (engineDes.EngineID == engineID)
                {
                    // Each call builds a new instance, so engines are not shared between callers.
                    engine = (AnalyzeEngineBase)Activator.CreateInstance(engineDes.EngineType);
                    engine.EngineTypeName = engineDes.EngineName;
                    engine.EngineTypeID = engineID;
                }
            }
            
            return engine;
        }
    }
}
