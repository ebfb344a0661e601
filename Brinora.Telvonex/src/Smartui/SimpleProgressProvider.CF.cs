namespace Brinora.Telvonex.Smartui {
    public class SimpleProgressProvider : BaseProgressProvider {

        private int fTotalSteps;
        private int fCurStep;
        
        public void IncreCurStep() {
            IncreCurStep(1);
        }

        public void IncreCurStep(int increment) {
            int newStep = fCurStep + increment;
            fCurStep = (newStep) >= 0 ? (newStep <= fTotalSteps ? newStep : fTotalSteps) : 0;
            OnProgressChanged();
        }

        public override int CurStep {
            get { return fCurStep; }
        }

        public override int TotalSteps {
            get { return fTotalSteps; }
        }

        public SimpleProgressProvider(int totalSteps) : base() {
            fTotalSteps = totalSteps;
            fCurStep = 0;
        }
    }
}
