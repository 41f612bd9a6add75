/*
 * Helpers for walking and editing Revit MEP networks: reading connectors from curves and family
 * instances, following connections outward from a connector, picking the connector nearest a
 * point, cutting a gap into a pipe, duct, conduit or cable tray, and reading an element's section
 * size. BackAllConnectedElems drives the walk and relies on BackPipeConnectors and
 * BackInstanceConnectors to step past the connector it arrived through, while SliceMEPCurveIntoTwo
 * uses SetlocationCurve to reshape the pieces it keeps. Lengths and points are in Revit internal
 * units, and the methods that copy or move elements must run inside an open transaction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EllaNia.Models
{
    public static class PipeLineTools
    {
        /// <summary>
        /// 收集管线的快接口 或 设备的Connectors
        /// </summary>
        /// <param name="elem"></param>
        /// <returns> </returns>
        public static List<Connector> BackElemConnectors(Element elem)
        {
            // Returns every connector in iteration order whatever its type or state; anything that
            // is not an MEPCurve is cast to FamilyInstance, so elem must be one or the other with
            // an MEP model or the call throws.
            List<Connector> conns = new List<Connector>();
            ConnectorSetIterator connectors;
            if (elem is MEPCurve mepCurve)
            {
                connectors = mepCurve.ConnectorManager.Connectors.ForwardIterator();
            }
            else
            {
                connectors = (elem as FamilyInstance).MEPModel.ConnectorManager.Connectors.ForwardIterator();
            }

            while (connectors.MoveNext())
            {
                Connector conn = connectors.Current as Connector;
                conns.Add(conn);
            }
            return conns;
        }

        /// <summary>
        /// 返回除了和指定connector相同origin坐标外的其他connectors
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        public static List<Connector> BackInstanceConnectors(FamilyInstance instance, Connector conn)
        {
            // Keeps only connectors attached to something (non-empty AllRefs) that do not sit at
            // conn's origin, that is the ways out other than the one arrived through. A null
            // instance or missing MEPModel gives an empty list, and so does a null conn, because
            // every connector is then skipped.
            List<Connector> conns = new List<Connector>();
            MEPModel mepModel = instance?.MEPModel;
            if (mepModel == null) return conns;
            ConnectorSetIterator connectors = mepModel.ConnectorManager.Connectors.ForwardIterator();
            while (connectors.MoveNext())
            {
                if (connectors.Current is Connector conn1)
                {
                    if (conn1.AllRefs.Size <= 0) continue;
                    if (conn == null) continue;
                    if (conn1.Origin.IsAlmostEqualTo(conn.Origin)) continue;
                    conns.Add(conn1);
                }
            }
            return conns;
        }

        public static List<Connector> BackPipeConnectors(Element elem, Connector conn)
        {
            // Pipe counterpart of BackInstanceConnectors: elem must be an MEPCurve and conn
            // non-null or the cast or Origin access throws. For a straight segment with both ends
            // connected, entering at one end returns just the far-end connector.
            List<Connector> conns = new List<Connector>();
            ConnectorSetIterator connectors = (elem as MEPCurve).ConnectorManager.Connectors.ForwardIterator();
            while (connectors.MoveNext())
            {
                Connector conn1 = connectors.Current as Connector;
                if (conn1.AllRefs.Size <= 0) continue;
                if (conn1.Origin.IsAlmostEqualTo(conn.Origin)) continue;
                conns.Add(conn1);
            }
            return conns;
        }

        public static void BackAllConnectedElems(Connector connector,
            ref List<ElementId> ConnectedElemListId,
            ref List<Connector> ConnsOfHorizontal,
            ref List<Element> allSprinkler)
        {
            // Depth-first walk from connector collecting visited element ids, the connector pairs
            // where the walk meets a horizontal pipe, and sprinkler instances; the three lists are
            // filled in place and shared by every recursive call, and the id list also stops
            // loops. Example: vertical pipe A joined by elbow F to horizontal pipe B: entering A
            // adds A and moves to its far connector, F is added and its other connector followed,
            // B is found horizontal, that connector and B's are stored, and the branch ends.
            if (connector == null)
            {
                return;
            }
            if (connector.IsConnected == false)
            {
                return;
            }
            // Logical and undefined connectors carry no physical joint to follow, so the walk ends
            // at them.
            if (connector.ConnectorType == ConnectorType.Logical || connector.ConnectorType == ConnectorType.Undefined)
            {
                return;
            }
            Domain domain = connector.Domain;
            ConnectorSetIterator cuConners = connector.AllRefs.ForwardIterator();
            Element cuElement = null;
            Connector newConn = null;
            // The neighbour is the owner of the first non-logical connector in AllRefs lying
            // within 0.01 of this one; if none qualifies, cuElement stays null and the call ends
            // in the final else.
            while (cuConners.MoveNext())
            {
                newConn = cuConners.Current as Connector;
                if (newConn.ConnectorType == ConnectorType.Logical || newConn.ConnectorType == ConnectorType.Undefined)
                {
                    continue;
                }
                if (newConn.Origin.DistanceTo(connector.Origin) < 0.01) //同心
                {
                    cuElement = newConn.Owner;
                    break;
                }
            }
            // Visited elements end this branch; horizontal pipes are never added to the list, so a
            // horizontal pipe reached from two sides contributes a connector pair each time.
            if (cuElement != null && ConnectedElemListId.Contains(cuElement.Id)) //如果添加过则终止
            {
                return;
            }

            if (cuElement != null && cuElement.Category != null && cuElement.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves) //管道类型
            {
                LocationCurve locationCurve = cuElement.Location as LocationCurve;
                if (locationCurve == null)
                {
                    return;
                }
                Curve curve = locationCurve.Curve;
                Line line = curve as Line;
                if (line == null)
                {
                    return;
                }
                // A direction with almost no Z part counts as horizontal: the joint is recorded
                // and the walk does not go along the pipe, so each branch stops at its first
                // horizontal run.
                if (Math.Abs(line.Direction.Z) < 0.001) //水平管线 -> 添加并返回
                {
                    ConnsOfHorizontal.Add(connector);
                    ConnsOfHorizontal.Add(newConn);
                    return;
                }

                ConnectedElemListId.Add(cuElement.Id);
                // Passing the arrival connector drops the pipe's end at that point, leaving the
                // far end; only connectors in the starting domain that are still connected are
                // followed.
                List<Connector> conns = BackPipeConnectors(cuElement, connector);
                foreach (Connector conn in conns)
                {
                    if (conn.Domain != domain)
                    {
                        continue;
                    }
                    if (!conn.IsConnected)
                    {
                        continue;
                    }
                    BackAllConnectedElems(conn, ref ConnectedElemListId, ref ConnsOfHorizontal, ref allSprinkler);
                }
            }
            else if (cuElement != null && cuElement.GetType().ToString() == "Autodesk.Revit.DB.FamilyInstance") //族
            {
                // The type-name test matches FamilyInstance exactly, so an element whose runtime
                // type only derives from it ends the walk in the final else.
                ConnectedElemListId.Add(cuElement.Id);
                // Sprinklers are recorded but still walked through like any other instance.
                if (cuElement.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Sprinklers)
                {
                    allSprinkler.Add(cuElement);
                }
                List<Connector> conns = BackInstanceConnectors(cuElement as FamilyInstance, connector);
                foreach (Connector conn in conns)
                {
                    if (conn.Domain != domain)
                    {
                        continue;
                    }
                    if (!conn.IsConnected)
                    {
                        continue;
                    }
                    BackAllConnectedElems(conn, ref ConnectedElemListId, ref ConnsOfHorizontal, ref allSprinkler);
                }
            }
            else
            {
                return;
            }
        }

        private static bool IsConnected(Connector cuConner, Connector connector)
        {
            // Turns any exception from IsConnectedTo into false.
            try
            {
                return cuConner.IsConnectedTo(connector);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 获取管线的LocationCurve
        /// </summary>
        /// <param name="pipe"></param>
        /// <returns></returns>
        public static Line GetPipeLocLine(Element pipe)
        {
            // Returns null for a null element, an element without a curve location, or a location
            // curve that is not a straight Line, such as an arc.
            if (pipe == null)
            {
                return null;
            }
            LocationCurve locationCurve = pipe.Location as LocationCurve;
            if (locationCurve == null)
            {
                return null;
            }
            return locationCurve.Curve as Line;
        }

        /// <summary>
        /// 选出列表中坐标距离point点坐标最近的connector
        /// </summary>
        /// <param name="newConns"></param>
        /// <param name="connPoint"></param>
        /// <returns></returns>
        public static Connector FindConnector(List<Connector> newConns, XYZ connPoint)
        {
            // v = -1 means nothing measured yet, as real distances are never negative. The first
            // connector is taken, then only a strictly smaller distance replaces it, so ties keep
            // the earlier one: distances 2, 1, 1 pick the second. An empty list returns null.
            Connector conn = null;
            double v = -1;
            foreach (Connector conn1 in newConns)
            {
                if (v == -1)
                {
                    v = conn1.Origin.DistanceTo(connPoint);
                    conn = conn1;
                }
                else if (conn1.Origin.DistanceTo(connPoint) < v)
                {
                    v = conn1.Origin.DistanceTo(connPoint);
                    conn = conn1;
                }
            }
            return conn;
        }

        /// <summary>
        /// 查找元素为elem的设备或管线中点为point的的connector
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static Connector FindConnector(Element elem, XYZ point)
        {
            // Same nearest search over the element's own connectors, skipping logical and
            // undefined ones, and null when none remains; elem must be an MEPCurve or a
            // FamilyInstance with an MEP model.
            Connector conn = null;
            double v = -1;
            ConnectorSetIterator connectors;
            if (elem is MEPCurve mepCurve)
            {
                connectors = mepCurve.ConnectorManager.Connectors.ForwardIterator();
            }
            else
            {
                connectors = (elem as FamilyInstance).MEPModel.ConnectorManager.Connectors.ForwardIterator();
            }

            while (connectors.MoveNext())
            {
                Connector conn1 = connectors.Current as Connector;
                if (conn1.ConnectorType == ConnectorType.Logical || conn1.ConnectorType == ConnectorType.Undefined)
                {
                    continue;
                }

                if (v == -1)
                {
                    v = conn1.Origin.DistanceTo(point);
                    conn = conn1;
                }
                else if (conn1.Origin.DistanceTo(point) < v)
                {
                    v = conn1.Origin.DistanceTo(point);
                    conn = conn1;
                }
            }
            return conn;
        }

        /// <summary>
        /// 根据给定点分割管线, point在管线上
        /// </summary>
        /// <param name="element"></param>
        /// <param name="point"></param>
        /// <param name="document"></param>
        /// <param name="lf"></param>
        public static List<MEPCurve> SliceMEPCurveIntoTwo(Element element, XYZ point, Document document, double lf)
        {
            // Cuts a gap of length lf centred on point, keeping a start piece from start to point
            // minus lf/2 and an end piece from point plus lf/2 to end. Example: a pipe from 0 to
            // 10 with point at 4 and lf 1 gives 0 to 3.5 and 4.5 to 10. The original becomes the
            // end piece, a copy becomes the start piece and takes over the original's start
            // connections, and the copy comes first in the list; if neither piece survives nothing
            // changes and the list is empty.
            List<MEPCurve> newMepCurves = new List<MEPCurve>();
            MEPCurve mepCurve = element as MEPCurve;
            LocationCurve locationCurve = mepCurve.Location as LocationCurve;
            XYZ start = locationCurve.Curve.GetEndPoint(0);
            XYZ end = locationCurve.Curve.GetEndPoint(1);

            Curve upLine = null;
            Curve downLine = null;
            bool isOnStart = false;
            bool isOnEnd = false;

            if (start.DistanceTo(point) < 0.00984251968503937) //两点距离较近，点在开始点，构造开始线为null
            {
                isOnStart = true;
            }
            else
            {
                upLine = Line.CreateBound(start, point);
                Line upLineLine = upLine as Line;
                XYZ cutStart = point + -upLineLine.Direction * (lf / 2);
                // If half the gap reaches past start, the segment start to cutStart points
                // backwards, which the direction test catches along with too-short pieces; both
                // mean no start piece. Example: start 0, point 1, lf 4 gives cutStart -1, a
                // reversed direction, so isOnStart.
                if (cutStart.IsAlmostEqualTo(start, 0.001))
                {
                    isOnStart = true;
                }
                else
                {
                    Line line = Line.CreateBound(start, cutStart);
                    if (!line.Direction.IsAlmostEqualTo(upLineLine.Direction) || line.Length < 0.00984251968503937)
                    {
                        isOnStart = true;
                    }
                    else
                    {
                        upLine = line;
                    }
                }
            }

            // This test uses a larger distance than the start test (0.0974 against 0.0098), so a
            // point counts as at the end from further away than it counts as at the start.
            if (point.DistanceTo(end) < 0.09740259740259741) //末端相关
            {
                isOnEnd = true;
            }
            else
            {
                downLine = Line.CreateBound(point, end);
                Line downLineLine = downLine as Line;
                // Mirror of the start side: a cut point past end, or an end piece shorter than the
                // minimum, means no end piece.
                XYZ cutEnd = point + downLineLine.Direction * (lf / 2);
                if (cutEnd.IsAlmostEqualTo(end, 0.001))
                {
                    isOnEnd = true;
                }
                else
                {
                    Line line = Line.CreateBound(cutEnd, end);
                    if (!downLineLine.Direction.IsAlmostEqualTo(line.Direction) || line.Length < 0.00984251968503937)
                    {
                        isOnEnd = true;
                    }
                    else
                    {
                        downLine = line;
                    }
                }
            }

            //调整管线
            if (!isOnStart && !isOnEnd)
            {
                // The copy is made while the original still spans start to end, so the original's
                // start connector is still found at start in the loop below; shortening the
                // original first would move that connector and the match would fail.
                ICollection<ElementId> collection = ElementTransformUtils.CopyElement(document, mepCurve.Id, new XYZ(0, 0, 0));
                Element newmep = document.GetElement(collection.ElementAt(0));
                MEPCurve newmepcurve = newmep as MEPCurve;
                (newmepcurve.Location as LocationCurve).Curve = upLine;
                SetlocationCurve(newmep, upLine as Line);
                // Every End, Curve or Physical neighbour joined at the original's start is
                // disconnected from it and connected to the copy's connector at start, which now
                // begins the start piece.
                ConnectorSetIterator connectors = mepCurve.ConnectorManager.Connectors.ForwardIterator();
                while (connectors.MoveNext())//遍历原始管道的连接件
                {
                    Connector conn0 = connectors.Current as Connector;
                    if (conn0.Origin.IsAlmostEqualTo(start))//与起点坐标相同
                    {
                        ConnectorSetIterator connectors1 = conn0.AllRefs.ForwardIterator();
                        while (connectors1.MoveNext())//遍历被连接的构件
                        {
                            Connector conn1 = connectors1.Current as Connector;
                            if (conn1 != null)
                            {
                                if (conn1.ConnectorType == ConnectorType.End || conn1.ConnectorType == ConnectorType.Curve || conn1.ConnectorType == ConnectorType.Physical)
                                {
                                    if (conn1.Owner.UniqueId != mepCurve.UniqueId) //自己本身的线不用
                                    {
                                        conn0.DisconnectFrom(conn1); //原始管道的的连接件与该设备断开连接
                                        //新管线端连接器与设备连接
                                        ConnectorSetIterator connectors2 = newmepcurve.ConnectorManager.Connectors.ForwardIterator();
                                        while (connectors2.MoveNext())
                                        {
                                            Connector conn2 = connectors2.Current as Connector;
                                            if (conn2.Origin.IsAlmostEqualTo(start))
                                            {
                                                conn2.ConnectTo(conn1);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                newMepCurves.Add(newmepcurve);
            }

            if (!isOnEnd)
            {
                locationCurve.Curve = downLine;
                newMepCurves.Add(mepCurve);
                SetlocationCurve(element, downLine as Line);
            }
            else if (!isOnStart)
            {
                // With no end piece the original is shortened in place to become the start piece.
                locationCurve.Curve = upLine;
                newMepCurves.Add(mepCurve);
                SetlocationCurve(element, upLine as Line);
            }
            return newMepCurves;
        }

        public static void SetlocationCurve(Element newmep, Line line)
        {
            // Only Duct, Pipe, Conduit and CableTray are handled; any other element leaves curve
            // null and the assignment throws.
            LocationCurve curve = null;
            if (newmep is Duct)
            {
                curve = (newmep as Duct).Location as LocationCurve;
            }
            else if (newmep is Pipe)
            {
                curve = (newmep as Pipe).Location as LocationCurve;
            }
            else if (newmep is Conduit)
            {
                curve = (newmep as Conduit).Location as LocationCurve;
            }
            else if (newmep is CableTray)
            {
                curve = (newmep as CableTray).Location as LocationCurve;
            }
            curve.Curve = line;
        }

        /// <summary>
        /// 获取管线宽度
        /// </summary>
        /// <param name="pipelineItem"></param>
        /// <returns></returns>
        public static double GetPipelineElemWidth(Element pipelineItem)
        {
            // Returns the section width in internal units: a duct falls back to its diameter when
            // the width parameter is absent, a pipe gives its outer diameter, a conduit its
            // diameter, a tray its width, and any other element 0.
            Parameter para = null;
            if (pipelineItem is Duct)
            {
                para = pipelineItem.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM);
                if (para == null)
                {
                    para = pipelineItem.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM);
                }
            }
            else if (pipelineItem is Pipe)
            {
                para = pipelineItem.get_Parameter(BuiltInParameter.RBS_PIPE_OUTER_DIAMETER);
            }
            else if (pipelineItem is Conduit)
            {
                para = pipelineItem.get_Parameter(BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM);
            }
            else if (pipelineItem is CableTray)
            {
                para = pipelineItem.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM);
            }
            else
            {
                return 0;
            }
            return para.AsDouble();
        }

        /// <summary>
        /// 获取管线高度
        /// </summary>
        /// <param name="pipeline"></param>
        /// <returns></returns>
        internal static double GetPipelineHeight(Element pipeline)
        {
            // Pipes and conduits return the same diameter as the width method, so a round section
            // has equal width and height; a tray gives its height and any other element 0.
            double lsHeight = 0;
            if (pipeline is Duct)
            {
                // A round duct has no height parameter; its diameter stands in, as for the width.
                lsHeight = (pipeline.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM) ?? pipeline.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM)).AsDouble();
            }
            else if (pipeline is CableTray)
            {
                lsHeight = pipeline.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).AsDouble();
            }
            else if (pipeline is Pipe)
            {
                lsHeight = pipeline.get_Parameter(BuiltInParameter.RBS_PIPE_OUTER_DIAMETER).AsDouble();
            }
            else if (pipeline is Conduit)
            {
                lsHeight = pipeline.get_Parameter(BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM).AsDouble();
            }
            return lsHeight;
        }
    }
}
