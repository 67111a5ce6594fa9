/*
 * Walks a DorleniaCommand tree depth-first and reports it to a visitor through abstract callbacks.
 * Visit zeroes Depth and wraps the walk in VisitStart and VisitEnd. VisitRec calls each node's
 * AcceptStart, descends into the children of DorleniaCommandParent subclasses or into the step a
 * call step resolves to, then calls AcceptEnd. Depth rises by one per nesting level, and Descend
 * lets a start callback prune a subtree. Helper overrides every callback with an empty body, so a
 * visitor can override only those it needs.
 */
using UnityEngine;

namespace Dorlenia.DorleniaCommand
{
    public abstract class DorleniaCommandVisitor
    {
        protected DorleniaCommandVisitor() { }

        /// <summary>
        /// Zero at the root and one higher for each level of children being visited; Visit resets
        /// it and VisitRec raises and lowers it.
        /// </summary>
        public int Depth { get; internal set; }

        /// <summary>
        /// Read after AcceptStart, so a visitor can clear it in a start callback to skip that
        /// node's children. It is set again before each node's start callback.
        /// </summary>
        internal bool Descend { get; set; } = true;

        /// <summary>
        /// Called once each per Visit, before and after the whole walk.
        /// </summary>
        public abstract void VisitStart();
        public abstract void VisitEnd();

        /// <summary>
        /// These Start/End pairs bracket a node. VisitRec reaches them only through
        /// command.AcceptStart and AcceptEnd, which decide which ones run.
        /// </summary>
        public abstract void VisitCommandStart(DorleniaCommand command);
        public abstract void VisitCommandEnd(DorleniaCommand command);

        public abstract void VisitParentStart(DorleniaCommandParent command);
        public abstract void VisitParentEnd(DorleniaCommandParent command);

        public abstract void VisitBlockStart(DorleniaCommandBlock command);
        public abstract void VisitBlockEnd(DorleniaCommandBlock command);

        public abstract void VisitStepStart(DorleniaCommandStep command);
        public abstract void VisitStepEnd(DorleniaCommandStep command);

        public abstract void VisitLiveStepStart(DorleniaCommandLiveStep command);
        public abstract void VisitLiveStepEnd(DorleniaCommandLiveStep command);

        public abstract void VisitCallStepStart(DorleniaCommandCallStep command);
        public abstract void VisitCallStepEnd(DorleniaCommandCallStep command);

        /// <summary>
        /// Called by VisitRec for a call step whose start callback left Descend true. The returned
        /// step is wrapped in a new block and visited one level deeper.
        /// </summary>
        public abstract DorleniaCommandStep GetCallStepCommand(DorleniaCommandCallStep command);

        public abstract void VisitObject(DorleniaCommandObject command);

        public abstract void VisitObjectAnimate(DorleniaCommandObjectAnimate command);
        public abstract void VisitObjectLiveAnimate(DorleniaCommandObjectLiveAnimate command);

        public abstract void VisitMoveGlobal(DorleniaCommandMoveGlobal command);
        public abstract void VisitRotateGlobal(DorleniaCommandRotateGlobal command);
        public abstract void VisitScaleGlobal(DorleniaCommandScaleGlobal command);

        public abstract void VisitMoveLocal(DorleniaCommandMoveLocal command);
        public abstract void VisitMoveLocalOn(DorleniaCommandMoveLocalOn command);
        public abstract void VisitMoveLocalTo(DorleniaCommandMoveLocalTo command);
        public abstract void VisitMoveLocalLive(DorleniaCommandMoveLocalLive command);
        public abstract void VisitRotateLocal(DorleniaCommandRotateLocal command);
        public abstract void VisitRotateLocalTo(DorleniaCommandRotateLocalTo command);
        public abstract void VisitRotateLocalOn(DorleniaCommandRotateLocalOn command);
        public abstract void VisitRotateLocalLive(DorleniaCommandRotateLocalLive command);
        public abstract void VisitScale(DorleniaCommandScale command);
        public abstract void VisitScaleTo(DorleniaCommandScaleTo command);
        public abstract void VisitScaleOn(DorleniaCommandScaleOn command);

        public abstract void VisitTransform(DorleniaCommandTransform command);

        public abstract void VisitSetActive(DorleniaCommandSetActive command);
        public abstract void VisitSetHighlight(DorleniaCommandSetHighlight command);
        public abstract void VisitSetGhost(DorleniaCommandSetGhost command);
        public abstract void VisitSetDoubleMesh(DorleniaCommandSetDoubleMesh command);
        public abstract void VisitUIElement(DorleniaCommandUIElement command);

        public abstract void VisitShowMessage(DorleniaCommandShowMessage command);
        public abstract void VisitShowImage(DorleniaCommandShowImage command);
        public abstract void VisitShowVideo(DorleniaCommandShowVideo command);

        public abstract void VisitShowMarker(DorleniaCommandShowMarker command);

        /// <summary>
        /// Entry point: resets Depth so one visitor instance can be reused across walks.
        /// </summary>
        public static void Visit(DorleniaCommandVisitor visitor, DorleniaCommand command)
        {
            visitor.Depth = 0;
            visitor.VisitStart();

            VisitRec(visitor, command);

            visitor.VisitEnd();
        }

        static void VisitRec(DorleniaCommandVisitor visitor, DorleniaCommand command)
        {
            // Reset before every node, so clearing it in one start callback prunes only that
            // node's subtree.
            visitor.Descend = true;
            command.AcceptStart(visitor);

            // Only true subclasses of DorleniaCommandParent are entered; an object of exactly that
            // type is not.
            if (command.GetType().IsSubclassOf(typeof(DorleniaCommandParent)))
            {
                if (visitor.Descend)
                {
                    DorleniaCommandParent parent = (DorleniaCommandParent)command;

                    visitor.Depth++;
                    foreach (DorleniaCommand childCommand in parent.Commands)
                    {
                        VisitRec(visitor, childCommand);
                    }
                    visitor.Depth--;
                }
            }
            else if(command.GetType() == typeof(DorleniaCommandCallStep))
			{
                if (visitor.Descend) { 
                    DorleniaCommandCallStep parent = (DorleniaCommandCallStep)command;

                    visitor.Depth++;

                    DorleniaCommandStep callStep = visitor.GetCallStepCommand(parent);

                    // The resolved step is visited inside a fresh block, so the visitor sees that
                    // block around the step's callbacks.
                    VisitRec(visitor, new DorleniaCommandBlock(callStep));

                    visitor.Depth--;
                }
            }

            // Runs even when Descend was cleared, so start and end callbacks stay paired.
            command.AcceptEnd(visitor);
        }

        /// <summary>
        /// Visitor with empty bodies for every callback, meant as a base to override selectively.
        /// </summary>
        public class Helper : DorleniaCommandVisitor
        {
            public override void VisitStart() { }

            public override void VisitEnd() { }

            public override void VisitCommandStart(DorleniaCommand command) { }

            public override void VisitCommandEnd(DorleniaCommand command) { }

            public override void VisitParentStart(DorleniaCommandParent command) { }
            public override void VisitParentEnd(DorleniaCommandParent command) { }

            public override void VisitBlockStart(DorleniaCommandBlock command) { }
            public override void VisitBlockEnd(DorleniaCommandBlock command) { }

            public override void VisitStepStart(DorleniaCommandStep command) { }
            public override void VisitStepEnd(DorleniaCommandStep command) { }

            public override void VisitLiveStepStart(DorleniaCommandLiveStep command) { }
            public override void VisitLiveStepEnd(DorleniaCommandLiveStep command) { }

            public override void VisitCallStepStart(DorleniaCommandCallStep command) { }
            public override void VisitCallStepEnd(DorleniaCommandCallStep command) { }

            /// <summary>
            /// Returns null, so a subclass that lets VisitRec descend into call steps supplies the
            /// step itself here.
            /// </summary>
            public override DorleniaCommandStep GetCallStepCommand(DorleniaCommandCallStep command) { return null; }

            public override void VisitObject(DorleniaCommandObject command) { }

            public override void VisitObjectAnimate(DorleniaCommandObjectAnimate command) { }

            public override void VisitObjectLiveAnimate(DorleniaCommandObjectLiveAnimate command) { }

            public override void VisitMoveGlobal(DorleniaCommandMoveGlobal command) { }

            public override void VisitMoveLocal(DorleniaCommandMoveLocal command) { }

            public override void VisitMoveLocalTo(DorleniaCommandMoveLocalTo command) { }
            public override void VisitMoveLocalOn(DorleniaCommandMoveLocalOn command) { }


            public override void VisitMoveLocalLive(DorleniaCommandMoveLocalLive command) { }

            public override void VisitRotateGlobal(DorleniaCommandRotateGlobal command) { }

            public override void VisitRotateLocal(DorleniaCommandRotateLocal command) { }

            public override void VisitRotateLocalTo(DorleniaCommandRotateLocalTo command) { }
            public override void VisitRotateLocalOn(DorleniaCommandRotateLocalOn command) { }


            public override void VisitRotateLocalLive(DorleniaCommandRotateLocalLive command) { }

            public override void VisitScaleGlobal(DorleniaCommandScaleGlobal command) { }

            public override void VisitScale(DorleniaCommandScale command) { }

            public override void VisitScaleTo(DorleniaCommandScaleTo command) { }
            public override void VisitScaleOn(DorleniaCommandScaleOn command) { }

            public override void VisitTransform(DorleniaCommandTransform command) { }

            public override void VisitSetActive(DorleniaCommandSetActive command) { }

            public override void VisitSetHighlight(DorleniaCommandSetHighlight command) { }

            public override void VisitSetGhost(DorleniaCommandSetGhost command) { }

            public override void VisitSetDoubleMesh(DorleniaCommandSetDoubleMesh command) { }

            public override void VisitUIElement(DorleniaCommandUIElement command) { }

            public override void VisitShowMessage(DorleniaCommandShowMessage command) { }

            public override void VisitShowImage(DorleniaCommandShowImage command) { }

            public override void VisitShowVideo(DorleniaCommandShowVideo command) { }

            public override void VisitShowMarker(DorleniaCommandShowMarker command) { }
        }
    }
}
